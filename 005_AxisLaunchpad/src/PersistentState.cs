/*
 * Holds the launchpad's recent database files and recent server connections as two lists, written
 * to and read from XML with XmlSerializer. Both entry kinds derive from PersistentItem, whose
 * LastUsed time orders and ages the lists.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Axis.Launchpad
    {
    /// <summary>
    /// The XmlInclude attributes register the two derived entry types with the serializer alongside
    /// the base item type.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(Axis.Launchpad.PersistentState.Connection))]
    [System.Xml.Serialization.XmlInclude(typeof(Axis.Launchpad.PersistentState.File))]
    public class PersistentState
        {
        [Serializable]
        public class PersistentItem
            {
            /// <summary>
            /// Entries are ordered newest first by this time and removed once it is more than 30
            /// days before today.
            /// </summary>
            public DateTime LastUsed;
            }

        [Serializable]
        public class File : PersistentItem
            {
            public String AxisID;
            public String Path;
            }

        [Serializable]
        public class Connection : PersistentItem
            {
            public string AxisID;
            public string Host;
            public string Port;
            }

        /// <summary>
        /// Initialized here so a freshly constructed state, used when no file could be read, has
        /// empty rather than null lists.
        /// </summary>
        public List<File> RecentFiles = new List<File>();

        public List<Connection> RecentConn = new List<Connection>();
        }
    }
