/*
 * Holds a data source and an ordered list of bulk operation steps, and passes ID and reference
 * renames down to them. Axis ID renames go to the data source and to every step. Reference renames
 * go only to the data source. Each method returns true if any child call returned true.
 */
using System;
using System.Collections.Generic;

using Alrivio.Util;

namespace Alrivio.Forms
{
    [Serializable]
    public class BulkOpNut : NutBase
    {
        public NutDataSource DataSource = null;

        public List<BulkOpStep> Steps = new List<BulkOpStep>();

        public override bool TraverseAxisIDs( string oldID, string newID )
        {
            bool ret = false;

            if ( DataSource != null )
            {
                // The |= operator is used instead of || so that every child is still visited after
                // one has returned true.
                ret |= DataSource.TraverseAxisIDs( oldID, newID );
            }

            if ( Steps != null )
            {
                foreach ( BulkOpStep bos in Steps )
                {
                    ret |= bos.TraverseAxisIDs( oldID, newID );
                }
            }

            return ret;
        }

        public override bool TraverseReferences( string targetName, string newName, bool doUpdate )
        {
            bool ret = false;

            if ( DataSource != null )
            {
                ret |= DataSource.TraverseReferences( targetName, newName, doUpdate );
            }

            return ret;
        }
    }
}
