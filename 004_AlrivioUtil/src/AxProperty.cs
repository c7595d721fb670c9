/*
 * Describes one field of a compound type: its names, prompt, comment, reference and unique flags,
 * a numeric range and a string length range. Names are lowercased when they come from constructor
 * arguments or XML. ToXML writes either a metadata Property element or a Record element with a
 * parentkey child, and the XmlNode constructor reads the same element names back. Equals compares
 * all thirteen fields, while GetHashCode mixes only name, prompt and comment, which still keeps
 * equal objects on equal hashes.
 */
using System;
using System.Xml;

namespace Alrivio.Util {
[Serializable]
public class AxProperty {

    private string name;
    private string typeName;
    private string displayTypeName;
    private string prompt;
    private string comment;
    private bool isReference;
    private bool isUnique;

    private long minValue;
    /// <summary>
    /// These defaults of 1000000 and 100 survive only in the parameterless constructor; every other
    /// constructor overwrites them, and the XML constructor uses 0 when an element is missing.
    /// </summary>
    private long maxValue = 1000000;
    private bool restrictRange;

    private int minLength;
    private int maxLength = 100;
    private bool upperCase;

    public string Name {
        get {
            return name;
        }
    }

    public string TypeName {
        get {
            return typeName;
        }
    }

    public string DisplayTypeName {
        get {
            return displayTypeName;
        }
    }

    public string Prompt {
        get {
            return prompt;
        }
    }

    public string Comment {
        get {
            return comment;
        }
    }

    public bool IsReference {
        get {
            return isReference;
        }
    }

    public bool IsUnique {
        get {
            return isUnique;
        }
    }

    public long MinValue {
        get {
            return minValue;
        }
    }

    public long MaxValue {
        get {
            return maxValue;
        }
    }

    public bool RestrictRange {
        get {
            return restrictRange;
        }
    }

    public int MinLength {
        get {
            return minLength;
        }
    }

    public int MaxLength {
        get {
            return maxLength;
        }
    }

    public bool UpperCase {
        get {
            return upperCase;
        }
    }

    public AxProperty(string aName, string aTypeName, string aDisplayTypeName, string aPrompt,
        string aComment, bool aIsReference, bool aIsUnique, long aMinValue, long aMaxValue,
        bool aRestrictRange, int aMinLength, int aMaxLength, bool aUpperCase) {

        // The name is lowercased, so "Amount" and "amount" make the same property name.
        name = aName.ToLower();
        typeName = aTypeName;
        displayTypeName = aDisplayTypeName;
        prompt = aPrompt;
        comment = aComment;

        isReference = aIsReference;
        isUnique = aIsUnique;

        minValue = aMinValue;
        maxValue = aMaxValue;
        restrictRange = aRestrictRange;

        minLength = aMinLength;
        maxLength = aMaxLength;
        upperCase = aUpperCase;
    }

    /// <summary>
    /// This overload sets no numeric range (0 to 0 with restrictRange false) and no display type
    /// name.
    /// </summary>
    public AxProperty(string aName, string aTypeName, string aPrompt,
        string aComment, int aMinLength, int aMaxLength, bool aUpperCase)
        : this(aName, aTypeName, null, aPrompt, aComment, false, false, 0, 0, false, aMinLength, aMaxLength, aUpperCase) {
    }

    /// <summary>
    /// This overload also leaves both length limits at 0 and upper-casing off.
    /// </summary>
    public AxProperty(string aName, string aTypeName, string aPrompt,
        string aComment)
        : this(aName, aTypeName, null, aPrompt, aComment, false, false, 0, 0, false, 0, 0, false) {
    }

    public AxProperty() {
        // empty
    }

    /// <summary>
    /// MemberwiseClone copies every field; the new name is stored as given and is not lowercased,
    /// unlike in the constructors.
    /// </summary>
    public AxProperty Clone(string newName) {
        AxProperty np = (AxProperty)MemberwiseClone();
        np.name = newName;
        return np;
    }

    public XmlNode ToXML(XmlDocument doc, bool asMetadata) {
        // String properties write both length limits and the upper-case flag, bool properties
        // write only the length limits, and other types write neither.
        bool isString = AxUtil.PrimitiveByName(typeName) == AxPrimitive.STRING;
        bool isStringOrBool = isString || AxUtil.PrimitiveByName(typeName) == AxPrimitive.BOOL;

        XmlNode node;
        XmlAttribute att;
        if (asMetadata) {
            node = doc.CreateNode(XmlNodeType.Element, "Property", null);
        }
        else {
            node = doc.CreateNode(XmlNodeType.Element, "Record", null);
            att = doc.CreateAttribute("RecordType");
            att.Value = "Property";
            node.Attributes.Append(att);

            // For integrity:
            XmlNode parkeynode = doc.CreateNode(XmlNodeType.Element, "parentkey", null);
            att = doc.CreateAttribute("ReferenceParent");
            att.Value = "true";
            parkeynode.Attributes.Append(att);
            node.AppendChild(parkeynode);
        }

        AxUtil.AppendXmlNode(doc, node, "Name", name);
        AxUtil.AppendXmlNode(doc, node, "TypeName", typeName);
        AxUtil.AppendXmlNode(doc, node, "DisplayTypeName", displayTypeName);
        AxUtil.AppendXmlNode(doc, node, "Prompt", prompt);
        AxUtil.AppendXmlNode(doc, node, "Comment", comment);
        AxUtil.AppendXmlNode(doc, node, "IsReference", IsReference);
        AxUtil.AppendXmlNode(doc, node, "IsUnique", isUnique);
        // The range is written only when it is enforced; reading back without it gives 0 for both,
        // so a property with range 5 to 10 and restrictRange false comes back as 0 to 0.
        if (restrictRange) {
            AxUtil.AppendXmlNode(doc, node, "MinValue", minValue);
            AxUtil.AppendXmlNode(doc, node, "MaxValue", maxValue);
        }
        AxUtil.AppendXmlNode(doc, node, "RestrictRange", restrictRange);
        if (isStringOrBool) {
            AxUtil.AppendXmlNode(doc, node, "MinLength", (long)minLength);
            AxUtil.AppendXmlNode(doc, node, "MaxLength", (long)MaxLength);
        }
        if (isString) {
            AxUtil.AppendXmlNode(doc, node, "UpperCase", upperCase);
        }

        return node;
    }

    public AxProperty(XmlNode node) {
        // Reads the same element names that ToXML writes for the metadata form.
        name = (AxUtil.GetXmlNodeText(node, "Name")).ToLower();
        typeName = AxUtil.GetXmlNodeText(node, "TypeName");
        displayTypeName = AxUtil.GetXmlNodeText(node, "DisplayTypeName");
        prompt = AxUtil.GetXmlNodeText(node, "Prompt");
        comment = AxUtil.GetXmlNodeText(node, "Comment");
        isReference = AxUtil.GetXmlNodeBool(node, "IsReference");
        isUnique = AxUtil.GetXmlNodeBool(node, "IsUnique");
        // Missing numbers default to "0", but text that is present and not numeric makes
        // long.Parse or int.Parse throw a FormatException.
        minValue = long.Parse(AxUtil.GetXmlNodeText(node, "MinValue", "0"));
        maxValue = long.Parse(AxUtil.GetXmlNodeText(node, "MaxValue", "0"));
        restrictRange = AxUtil.GetXmlNodeBool(node, "RestrictRange");
        minLength = int.Parse(AxUtil.GetXmlNodeText(node, "MinLength", "0"));
        maxLength = int.Parse(AxUtil.GetXmlNodeText(node, "MaxLength", "0"));
        upperCase = AxUtil.GetXmlNodeBool(node, "UpperCase");
    }

    public override int GetHashCode() {
        return name.GetHashCode() ^ prompt.GetHashCode() ^ comment.GetHashCode();
    }

    public override bool Equals(object obj) {
        if (!(obj is AxProperty)) {
            return false;
        }

        AxProperty p2 = (AxProperty)obj;

        return p2.name == name &&
            p2.comment == comment &&
            p2.prompt == prompt &&
            p2.isReference == isReference &&
            p2.isUnique == isUnique &&
            p2.maxLength == maxLength &&
            p2.maxValue == maxValue &&
            p2.minLength == minLength &&
            p2.minValue == minValue &&
            p2.restrictRange == restrictRange &&
            p2.typeName == typeName &&
            p2.displayTypeName == displayTypeName &&
            p2.upperCase == upperCase;
    }
}
}
