using System;
using System.Collections;
using System.Collections.Generic;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>
    /// The remoting contract of the server ("axisbase1"), shared by the client and the server.
    /// Every call after Connect passes the session key; a session must be authenticated (also
    /// as guest) before any other call. Log-in data and records travel encrypted with the
    /// TripleDES key handed out by Connect; types travel by name.
    /// </summary>
    public abstract class AxListenerDef : MarshalByRefObject
    {
        /// <summary>Takes the client's RSA public key (CSP blob) and returns the session key, with the TripleDES key and IV encrypted by RSA-OAEP.</summary>
        public abstract string Connect(byte[] rsaPublicKey, out byte[] desKey, out byte[] desIV);
        public abstract void Disconnect(string sesKey);
        /// <summary>A null user is a guest.</summary>
        public abstract void Authenticate(string sesKey, string axisID, byte[] userEnc, byte[] pwEnc, out bool shouldChangePassword, out string roleset);
        /// <summary>Keeps the session alive; false if the session is not known.</summary>
        public abstract bool Handshake(string sesKey);
        public abstract void ChangePassword(string sesKey, byte[] oldPwEnc, byte[] newPwEnc);

        public abstract string[] GetLocalTypeNames(string sesKey, bool includeSystemTypes);
        public abstract AxCompoundType GetLocalAxisType(string sesKey, string name);
        public abstract List<AxFieldInfo> GetFieldInfo(string sesKey, string typeName);

        public abstract Hashtable CreateFish(string sesKey, string typeName);
        public abstract void DeleteFish(string sesKey, string typeName, int key);
        /// <summary>Returns the keys that were not deleted.</summary>
        public abstract string[] DeleteFishMulti(string sesKey, string typeName, int[] keys);
        /// <summary>Returns the encrypted record.</summary>
        public abstract byte[] LoadFish(string sesKey, string typeName, int fkey);
        public abstract bool SaveFish(string sesKey, string typeName, byte[] fishEnc, out short newVersion);
        /// <summary>Returns a message per record, null when it was saved.</summary>
        public abstract string[] SaveFishMulti(string sesKey, string typeName, byte[][] fishEnc, out int[] newKeys, out short[] newVersion);

        /// <summary>Runs the load and returns the length of the encrypted result, which is then
        /// read with SimpleLoadChunk.</summary>
        public abstract int SimpleLoadBegin(string sesKey, AxFishnet net, AxParameterShed paramShed);
        public abstract byte[] SimpleLoadChunk(string sesKey, int offs, int size);

        public abstract short GetTypesVersion(string sesKey);
        public abstract AxCompoundType AddType(string sesKey, AxProposedCompoundType t);
        public abstract AxTypeChangeInfo AnalyzeChangeType(string sesKey, string oldTypeName, AxProposedCompoundType newt);
        public abstract void ChangePropertyNames(string sesKey, string typeName, List<string> oldnames, List<string> newnames);
        public abstract AxCompoundType ChangeType(string sesKey, string oldTypeName, AxProposedCompoundType newt, AxTypeChangeInfo defaultValues);
        public abstract void DeleteType(string sesKey, string typeName);
        public abstract void RenameType(string sesKey, string typeName, string newName, string newComment, Dictionary<string, string> newTypeData);
        public abstract void WarnBulkSave(string sesKey, string typeName, int count);
        public abstract long GetCounter(string sesKey, string name, bool increment, out string expr);
    }
}
