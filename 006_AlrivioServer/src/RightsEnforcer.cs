using System;
using Alrivio.Data;

namespace Alrivio.Server
{
	/// <summary>
	/// Enforces user rights on served databases
	/// </summary>
    public class RightsEnforcer
    {
        /// <summary>
        /// Check whether a user has the rights to write something
        /// </summary>
        /// <param name="typename">Use null for changes to the access configuration</param>
        /// <param name="sp">Served pond - must not be null (it's not serving the config database.)</param>
        /// <param name="kind"></param>
        /// <param name="con">AxConnection</param>
        /// <returns></returns>
        static internal void CheckWriteRights(ServedPond sp,
            AxConnection con, string typename, RightKind kind)
        {
            // The login check runs before the superuser check, so the superuser flag counts for
            // nothing without a user name.
            if (con.UserName == null)
                throw new Exception("Not logged in");

            // Superusers skip the rights cache entirely.
            if (con.Superuser)
                return;

            // Needs sp.RightsCache, which Refresh sets only when the pond opened.
            bool hasRight = sp.RightsCache.HasRight(con.Roleset, typename, kind);
            bool allowed = hasRight;
            if (!allowed)
            {
                // Denial is signalled only by this exception; the method returns nothing.
                throw new Exception("User does not have the permission to make the changes (" + kind + ")");
            }
        }
    }
}
