/*
 * Serializable NutBase subclass that forwards reference renames and axis-ID replacements to its
 * DataSource and Code members, skipping whichever is null, and reports whether either one returned
 * true.
 */
namespace Alrivio.Forms
{
    using System;

    [Serializable]
    public class UserDefNut : NutBase
    {
        public NutBase.UsedNut Code;
        public NutDataSource DataSource;
        public string WindowClassName;
        public string CellControllerClassName;

        public override bool TraverseReferences(string targetName, string newName, bool doUpdate)
        {
            bool flag = false;
            if (this.DataSource != null)
            {
                // The non-short-circuit |= means Code is still traversed after DataSource returns
                // true, so both members always see the rename.
                flag |= this.DataSource.TraverseReferences(targetName, newName, doUpdate);
            }
            if (this.Code != null)
            {
                flag |= this.Code.TraverseReferences(targetName, newName, doUpdate);
            }
            return flag;
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool flag = false;
            if (this.DataSource != null)
            {
                // Same combination as above: a true from DataSource does not stop Code from
                // receiving the ID replacement.
                flag |= this.DataSource.TraverseAxisIDs(oldID, newID);
            }
            if (this.Code != null)
            {
                flag |= this.Code.TraverseAxisIDs(oldID, newID);
            }
            return flag;
        }
    }
}
