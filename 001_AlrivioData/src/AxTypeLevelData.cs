using System;
using System.Collections;
using System.Runtime.Serialization;
using Db = System.Data;

namespace Alrivio.Data
{
    /// <summary>
    /// Storage class for type-level ("pellet") data
    /// </summary>
    [Serializable]
    public class AxTypeLevelData : Hashtable, ISerializable
    {
        /// <summary>
        /// These are the only keys the indexer accepts; any other key throws on set.
        /// </summary>
        [NonSerialized]
        public static readonly string[] allowedKeys = { "RightToCreate", "RightToDelete", "RightToEdit", "RightToView",
             "ValidationFunction", "BeforeDeleteFunction", "AfterDeleteFunction", "AfterEditFunction", "AfterCreateFunction", "RemoteSaveFunction",
             "DefaultDisplayForm", "DefaultEditForm", "DefaultSelectForm", "AdHocCreatable", "AdHocSearchable"};

        public AxTypeLevelData() { }

        /// <summary>
        /// Ctor for deserialization via ISerializable
        /// </summary>
        /// <returns></returns>
        protected AxTypeLevelData(SerializationInfo info, StreamingContext context)
        {
            // Keys are stored as one '$'-joined string under the "$" entry, so a key containing
            // '$' would be split wrongly; empty pieces are skipped.
            string keysD = info.GetString("$");
            string[] keys = keysD.Split('$');
            foreach (string key in keys)
                if (key.Length > 0)
                    this[key] = info.GetString(key);
        }

        /// <summary>
        /// Deliver object fields for serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // For example, keys A and B give "$A$B", and removing the leading '$' leaves "A$B".
            foreach (string key in Keys)
            {
                sb.Append('$');
                sb.Append(key);
                info.AddValue(key, this[key]);
            }
            if (sb.Length > 0)
                sb.Remove(0, 1);
            info.AddValue("$", sb.ToString());
        }

        /// <summary>
        /// Prohibit external Add
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        protected void Add(object key, object val)
        {
        }

        /// <summary>
        /// Get or set legacy untyped value in base (prohibited)
        /// </summary>
        protected new object this[object key] { get { return ""; } set { } }

        /// <summary>
        /// Get or set value, checking for legal key input
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public new string this[string key]
        {
            // The get is not checked against allowedKeys; an absent key returns null.
            get { return (string)base[key]; }
            set 
            {
                checkKey(key);
                // Clear the item if set to null
                if (value == null)
                {
                    this.Remove(key);
                    return;
                }

                base[key]= value;
            }
        }

        /// <summary>
        /// Validate this key
        /// </summary>
        /// <param name="key"></param>
        protected void checkKey(string key)
        {
            // Matching is ordinal and case-sensitive.
            foreach (string k in allowedKeys)
                if (k.Equals(key))
                    return;
            throw new Exception("Attempted to save key '" + key + "' to AxTypeLevelData.");
        }

        /// <summary>
        /// Clone-copy and return new instance
        /// </summary>
        /// <returns></returns>
        public AxTypeLevelData Clone()
        {
            // The copy is shallow, but since values are strings it behaves like a full copy.
            AxTypeLevelData copy = new AxTypeLevelData();
            foreach (string key in this.Keys)
                copy[key] = this[key];
            return copy;
        }

    }
}
