/*
 * Reports the result of checking a type change: for each affected type, a list of field entries
 * that pair old and new properties and primitives with a change mode, a text description and an
 * optional default value, plus one overall Allowed flag.
 */
using System;
using System.Collections.Generic;

namespace Alrivio.Util {
[Serializable]
public class AxTypeChangeInfo {

    [Serializable]
    public class TCIField {
        public String FieldName;

        public AxProperty OldProperty;
        public AxProperty NewProperty;

        public AxPrimitive OldExtPrimitive;
        public AxPrimitive NewExtPrimitive;

        public object DefaultValue;

        /// <summary>
        /// Each field starts as Disallowed until one of the Set methods below marks it; each method
        /// sets both the mode and its matching description.
        /// </summary>
        public PropertyChangeMode ChangeMode = PropertyChangeMode.Disallowed;
        public String Description;

        public bool BelongsToOld;
        public bool BelongsToNew;

        public void SetAsLossConversion() {
            this.ChangeMode = PropertyChangeMode.LossConversion;
            this.Description = "Loss of precision";
        }

        public void SetAsSafeConversion() {
            this.ChangeMode = PropertyChangeMode.SafeConversion;
            this.Description = "Type conversion";
        }

        public void SetDisallowed() {
            this.ChangeMode = PropertyChangeMode.Disallowed;
            this.Description = "Conversion not allowed";
        }
    }

    [Serializable]
    public class TCIAffectedType {
        public string TypeName;
        public bool AnyRecordsAffected;
        public List<TCIField> Fields = new List<TCIField>();
    }

    public List<TCIAffectedType> AffectedTypes = new List<TCIAffectedType>();
    /// <summary>
    /// Starts as true and is not changed by any code in this class.
    /// </summary>
    public bool Allowed = true;
}
}
