/*
 * Models a named record type as an ordered list of AxProperty objects, a comment and a
 * string-to-string type-data map, and writes it to XML. An instance is built either from an
 * AxProposedCompoundType plus a property list, or by copying another type's properties under a new
 * name, comment and type data. ToXML writes one of two shapes: a metadata shape with a RecordType
 * element holding TypeData and Property children, or a record shape of nested Record elements
 * tagged by a RecordType attribute and given a running key. Each property is written by
 * AxProperty.ToXML, and properties named "key" or "^ver" are left out.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Alrivio.Util {
[Serializable]
public class AxCompoundType {

    private string name = null;
    private string comment = null;

    private List<AxProperty> properties = new List<AxProperty>();
    private Dictionary<string, string> typeData = new Dictionary<string, string>();

    public string Name {
        get {
            return name;
        }
    }

    /// <summary>
    /// Both constructors throw when the name is null, so this never dereferences null; a name such
    /// as "^x" counts as a system type.
    /// </summary>
    public bool IsSys {
        get {
            return name.StartsWith("^");
        }
    }

    public int PropertyCount {
        get {
            return properties.Count;
        }
    }

    public AxProperty Property(int i) {
        return properties[i];
    }

    /// <summary>
    /// A new array is built on each call, so changing it does not change this type's list, though
    /// the AxProperty objects in it are the same instances.
    /// </summary>
    public AxProperty[] Properties {
        get {
            return properties.ToArray();
        }
    }

    public string Comment {
        get {
            return comment;
        }
    }

    /// <summary>
    /// Returns a copy, so callers can edit the result without touching this type's map.
    /// </summary>
    public Dictionary<string, string> GetTypeData() {
        return new Dictionary<string, string>(typeData);
    }

    // The keyCounter is used for debugging purposes when asMetadata is false
    public XmlNode ToXML(XmlDocument doc, bool asMetadata, ref int keyCounter) {
        
        XmlNode node;
        XmlAttribute att;

        if (asMetadata) {
            node = doc.CreateNode(XmlNodeType.Element, "RecordType", null);
        }
        else {
            node = doc.CreateNode(XmlNodeType.Element, "Record", null);
            att = doc.CreateAttribute("RecordType");
            att.Value = "RecordType";
            node.Attributes.Append(att);
            
            // keyCounter is pre-incremented and passed by ref, so a caller starting at 0 gets key
            // 1 here and the next type serialized gets key 2; property records do not take a key.
            AxUtil.AppendXmlNode(doc, node, "key", (long)(++keyCounter));
        }

        // Name
        AxUtil.AppendXmlNode(doc, node, "Name", name);

        // Comment
        AxUtil.AppendXmlNode(doc, node, "Comment", comment);

        // TypeData            
        foreach (String key in typeData.Keys) {
            string data = typeData[key];
            // Null or empty type-data values are not written, so they are lost when the XML is
            // read back.
            if (data != null && data.Length > 0) {
                if (asMetadata) {
                    XmlNode td = doc.CreateNode(XmlNodeType.Element, "TypeData", null);

                    // name
                    att = doc.CreateAttribute("name");
                    att.Value = key;
                    td.Attributes.Append(att);

                    // type definition
                    td.InnerText = data;

                    node.AppendChild(td);
                }
                else {
                    XmlNode tdnode = doc.CreateNode(XmlNodeType.Element, "Record", null);
                    att = doc.CreateAttribute("RecordType");
                    att.Value = "TypeData";
                    tdnode.Attributes.Append(att);
                    node.AppendChild(tdnode);

                    AxUtil.AppendXmlNode(doc, tdnode, "name", key);
                    AxUtil.AppendXmlNode(doc, tdnode, "value", data);
                }
            }
        }

        // Properties
        foreach (AxProperty p in properties) {
            // These names are skipped here, and AxProposedCompoundType skips them too when copied
            // from a type, so they never appear in the XML.
            if (p.Name == "key" || p.Name == "^ver") {
                continue;
            }
            XmlNode pnode = p.ToXML(doc, asMetadata);
            node.AppendChild(pnode);
        }

        return node;
    }

    public AxCompoundType(AxProposedCompoundType proposed, List<AxProperty> props) {
            
        name = proposed.Name;
        if (name == null) {
            throw new Exception("internal 3g#CC");
        }

        if (props != null) {
            foreach (AxProperty p in props) {
                properties.Add(p);
            }
        }

        comment = proposed.Comment;

        foreach (string key in proposed.TypeData.Keys) {
            typeData[key] = proposed.TypeData[key];
        }
    }

    /// <summary>
    /// A null newTypeData means the template's type data is kept; the new type holds references to
    /// the template's AxProperty objects, not copies of them.
    /// </summary>
    public AxCompoundType(AxCompoundType template, string newName, string newComment, Dictionary<string, string> newTypeData) {

        name = newName;
        if (name == null) {
            throw new Exception("internal 3g#Ce");
        }

        comment = newComment;

        if (newTypeData == null) {
            newTypeData = template.GetTypeData();
        }
        foreach (string key in newTypeData.Keys) {
            typeData[key] = newTypeData[key];
        }

        foreach (AxProperty p in template.properties) {
            properties.Add(p);
        }
    }
}

}
