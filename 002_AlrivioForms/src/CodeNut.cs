/*
 * Holds source code, a DLL path, DLL search paths and references; both traversal overrides return
 * false unconditionally, so rename and axis-ID passes never record a change here.
 */
using System;
using System.Data.OleDb;

using Alrivio.Data;


namespace Alrivio.Forms
{
    [Serializable]
    public class CodeNut : NutBase
    {
        public string SourceCode;
        public string DllPath;
        public string[] DependentDllSearchPaths;
        public string[] References;

        public override bool TraverseReferences(string targetName, string newName, bool doUpdate)
        {
            return false;
        }
        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            return false;
        }
    }
}
