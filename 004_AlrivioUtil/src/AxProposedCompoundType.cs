/*
 * Holds a mutable draft of a compound type: its name, comment, property list and type data, which
 * the AxCompoundType constructor takes in. A draft is built empty, from an existing
 * AxCompoundType, or from a metadata RecordType element such as AxCompoundType.ToXML writes with
 * asMetadata true.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Alrivio.Util {
[Serializable]
public class AxProposedCompoundType {

    public string Name;
    public string Comment;
    public List<AxProperty> Properties = new List<AxProperty>();
    public Dictionary<string, string> TypeData = new Dictionary<string, string>();

    public AxProposedCompoundType() {
        // default
    }

    public AxProposedCompoundType(AxCompoundType template) {
        Name = template.Name;
        if (template.Properties != null) {
            foreach (AxProperty p in template.Properties) {
                // Skipping these names matches AxCompoundType.ToXML, so the draft carries only the
                // user-defined properties.
                if (p.Name == "key" || p.Name == "^ver") {
                    continue;
                }
                Properties.Add(p);
            }
        }
        Comment = template.Comment;
        Dictionary<String, String> tdata = template.GetTypeData();
        foreach (string key in tdata.Keys) {
            TypeData[key] = tdata[key];
        }
    }

    public AxProposedCompoundType(XmlNode node) {
        // The element name must match "RecordType" exactly, while child Property and TypeData
        // elements are matched without regard to case.
        if (string.Compare(node.Name, "RecordType") != 0) {
            throw new Exception("Can't create proposed compound type from XML: wrong node name");
        }

        Name = AxUtil.GetXmlNodeText(node, "Name");
        // A draft without a name is rejected here.
        if (Name.Length == 0) {
            throw new Exception("Can't create proposed compound type from XML: required nodes missing");
        }

        Comment = AxUtil.GetXmlNodeText(node, "Comment");

        foreach (XmlNode cnode in node.ChildNodes) {
            if (string.Compare(cnode.Name, "Property", true) == 0) {
                AxProperty pro = new AxProperty(cnode);
                Properties.Add(pro);
            }
            if (string.Compare(cnode.Name, "TypeData", true) == 0) {
                try {
                // A TypeData element without a name attribute fails on the null attribute, and
                // that failure is rethrown with the element's XML in the message.
                TypeData[cnode.Attributes["name"].Value] = cnode.InnerText;
                }
                catch {
                    throw new Exception("Invalid TypeData node: " + cnode.OuterXml);
                }
            }
        }
    }    
}

}
