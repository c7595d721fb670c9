/*
 * Holds the record classes kept as pond fish for display types, navigation bars, counters,
 * databases and axis links, each built empty or from a fish hashtable through AxObjectBase.
 * DisplayTypeCollection loads the display types once in its constructor and keeps that list in
 * step with the pond as Save and Delete change it, while GetNames and Get answer from memory only.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using Alrivio.Local3;
using Alrivio.Util;

namespace Alrivio.Data
{
    #region DisplayTypes

    public class DisplayTypeCollection
    {
        protected AxPond             pond;
        protected System.Collections.Generic.List<SysDisplayType> displayTypes;

        public DisplayTypeCollection(AxPond pond)
        {
            this.pond = pond;
            // Only the first 1000 display types are read; ToObjects maps the prefixed columns onto
            // SysDisplayType fields.
            AxDataTable tab = (AxDataTable) pond.CatchFish("^displaytype", 1000, null).Tables[0];
            displayTypes = new System.Collections.Generic.List<SysDisplayType>();
            tab.ToObjects(pond.AxisID+".^displaytype", typeof(SysDisplayType), displayTypes);
        }

        public string[] GetNames()
        {
            string[] names = new string[displayTypes.Count];
            for (int i=0; i<displayTypes.Count; i++)
                names[i] = ((SysDisplayType) displayTypes[i]).Name;
            // The names are sorted in a new array; the list itself keeps its load order.
            Array.Sort(names);
            return names;
        }

        public SysDisplayType Get(string name)
        {
            foreach (SysDisplayType dt in displayTypes)
                if (dt.Name==name) return dt;
            return null;
        }

        public void Save(SysDisplayType dtype)
        {
            // The name is normalized first, so the duplicate check compares the stored form; the
            // reference test lets an object already in the list keep its own name.
            dtype.Name = AxUtil.FixName(dtype.Name, false, true, AxUtil.DISPLAYTYPENAME_MAXLEN);
            foreach (SysDisplayType dt in displayTypes)
                if ((object)dtype!=(object)dt && dt.Name==dtype.Name)
                    throw new Exception("Duplicate display type name");
            
            // Removing before adding leaves one entry for an object saved again, and adds a new
            // object once.
            displayTypes.Remove(dtype);
            dtype.Save(pond, pond.GetLocalAxisType("^displaytype"));
            displayTypes.Add(dtype);
        }

        public void Delete(SysDisplayType dtype)
        {
            AxCompoundType ctype = pond.GetLocalAxisType("^displaytype");
            // The pond record is deleted by AxisKey, then the list entry is dropped.
            pond.DeleteFish(ctype, dtype.AxisKey);
            displayTypes.Remove(dtype);
        }
    } // DisplayTypeCollection

    public class SysDisplayType : AxObjectBase
    {
        public string Name;
        public string Comment;
        public string ControlString;

        public SysDisplayType()
        {
        }

        public SysDisplayType(AxPond pond, AxCompoundType t, Hashtable fish)
            : base(pond, t, fish) { }

        /// <summary>
        /// Reads the same three elements that ToXML writes, so a display type round-trips through
        /// XML.
        /// </summary>
        public SysDisplayType(XmlNode n)
        {
            Name          = AxUtil.GetXmlNodeText(n, "Name");
            Comment       = AxUtil.GetXmlNodeText(n, "Comment");
            ControlString = AxUtil.GetXmlNodeText(n, "ControlString");
        }

        public XmlNode ToXML(XmlDocument doc)
        {
            XmlNode nDisp = doc.CreateNode(XmlNodeType.Element, "DisplayType", null);
            AxUtil.AppendXmlNode(doc, nDisp, "Name",          Name);
            AxUtil.AppendXmlNode(doc, nDisp, "Comment",       Comment);
            AxUtil.AppendXmlNode(doc, nDisp, "ControlString", ControlString);
            return nDisp;
        }

    } // SysDisplayType
    #endregion DisplayTypes

    #region NavBars

    public class SysNavBar : AxObjectBase
    {
        public string GroupCaption;
        public string ItemCaption;
        public string Name;

        public SysNavBar(){}
        public SysNavBar(AxPond pond, AxCompoundType t, Hashtable fish) : base(pond, t, fish) {}
    }
    #endregion NavBars

    #region Counters

    /// <summary>
    /// Counter record with a name, an expression and a current value, empty by default.
    /// </summary>
    internal class SysCounter : AxObjectBase
    {
        public string Name  = "";
        public string Expr  = "";
        public long   Value = 0;

        public SysCounter() {}
        public SysCounter(AxPond pond, AxCompoundType t, Hashtable fish) : base(pond, t, fish) {}
    }
    #endregion Counters

    #region Databases

    internal class SysDBProp : AxObjectBase
    {
        public string AxisID;
        public SysDBProp(){}
        public SysDBProp(AxPond pond, AxCompoundType t, Hashtable fish) : base(pond, t, fish) {}
    }
    #endregion Databases

    #region Links

    public class SysAxisLink : AxObjectBase
    {
        public string AxisID;
        public int    LinkType;
        public string PathOrHost;
        public string Port;
        public string User;
        public string Password;

        public SysAxisLink(){}
        public SysAxisLink(AxPond pond, AxCompoundType t, Hashtable fish) : base(pond, t, fish) {}
    }
    #endregion Links
}
