using System;
using System.Security.Cryptography;

namespace Alrivio.Server
{
    /// <summary>
    /// Records information about a remote connection to the database server
    /// </summary>
    internal class AxConnection
    {
        /// <summary>Client's IP</summary>
        public string IPAddress;
        /// <summary>The open ServedPond</summary>
        public ServedPond ServedPond;

        /// <summary>Provides encryption/decryption for OutXML and InXML values at the nettwork level</summary>
        public TripleDES Crypto;

        // Status fields

        /// <summary>The name of the logged in user</summary>
        public string UserName;
        /// <summary>Whether this user is the superuser</summary>
        public bool Superuser;
        /// <summary>Names the user's role</summary>
        public string Roleset;

        /// <summary>Tracks when the connection was last made.  We'll use it to time-out inactive connections.</summary>
        public DateTime LastAccessed = DateTime.UtcNow;

        /// <summary>SimpleSave and SimpleLoad can be used to share variables between two possible remote clients</summary>
        public byte[] SimpleLoadResult = new byte[0];
    }
}
