using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>
    /// A pond served by an axisbase1 server: each member is forwarded to the server's AxListener by type
    /// name, with the user data encrypted by the session's TripleDES key and date-times sent as UTC.
    /// </summary>
    public class AxRemotePond : AxPond
    {
        /// <summary>SimpleLoad results are fetched in pieces of this many bytes</summary>
        public const int SIMPLELOAD_CHUNKSIZE = 65536;
        /// <summary>The server drops sessions idle for 5 minutes</summary>
        private const int HANDSHAKE_MILLISECONDS = 120000;

        private static bool channelRegistered;

        private AxListenerDef listener;
        private string sesKey;
        private TripleDES crypto;
        private string axisID;
        private bool closed;
        private Timer handshakeTimer;

        private string user;
        private string roleset = "";
        private bool shouldChangePassword;
        private Dictionary<string, FinalRight> rights;

        /// <summary>
        /// Connects to tcp://host:port/axisbase1 and agrees on a session key; with guest set, logs in as
        /// guest at once, otherwise the caller calls Authenticate. A read-only pond (a linked one) needs
        /// nothing more here, as the server decides what the login may write.
        /// </summary>
        public AxRemotePond(string host, int port, string axisID, bool readOnly, bool guest)
        {
            lock (typeof(AxRemotePond))
            {
                if (!channelRegistered)
                {
                    // A process that serves too has its TCP channel already, which also makes calls.
                    try
                    {
                        ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                    }
                    catch
                    {
                    }
                    channelRegistered = true;
                }
            }
            this.axisID = axisID;
            listener = (AxListenerDef)Activator.GetObject(typeof(AxListenerDef), "tcp://" + host + ":" + port + "/axisbase1");

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            byte[] desKey, desIV;
            sesKey = listener.Connect(rsa.ExportCspBlob(false), out desKey, out desIV);
            crypto = TripleDES.Create();
            crypto.Key = rsa.Decrypt(desKey, true);
            crypto.IV = rsa.Decrypt(desIV, true);
            handshakeTimer = new Timer(handshake, null, HANDSHAKE_MILLISECONDS, HANDSHAKE_MILLISECONDS);

            if (guest)
            {
                bool superAdmin;
                Authenticate(null, null, out superAdmin);
            }
        }

        private void handshake(object state)
        {
            try
            {
                if (!listener.Handshake(sesKey))
                    closed = true;
            }
            catch
            {
                closed = true;
            }
        }

        /// <summary>
        /// Logs in to the AxisID; a null or empty user is a guest, who may read only the pond's own
        /// settings. Throws when the server refuses the user or password.
        /// </summary>
        public void Authenticate(string user, string password, out bool superAdmin)
        {
            byte[] userEnc = null, pwEnc = null;
            if (!string.IsNullOrEmpty(user))
            {
                userEnc = serializeEncrypt(user);
                pwEnc = serializeEncrypt(password ?? "");
            }
            listener.Authenticate(sesKey, axisID, userEnc, pwEnc, out shouldChangePassword, out roleset);
            this.user = string.IsNullOrEmpty(user) ? null : user;
            rights = null;
            superAdmin = user == AxUtil.SUPER;
        }

        /// <summary>True when the server asks the logged-in user for a new password</summary>
        public bool ShouldChangePassword
        {
            get { return shouldChangePassword; }
        }

        /// <summary>The new password must pass AxUtil.IsValidPassword, or the server refuses it</summary>
        public void ChangePassword(string oldPassword, string newPassword)
        {
            listener.ChangePassword(sesKey, serializeEncrypt(oldPassword), serializeEncrypt(newPassword));
            shouldChangePassword = false;
        }

        public bool IsConnectionActive()
        {
            try
            {
                return listener.Handshake(sesKey);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rights per unqualified type name for a role set (lower-case roles joined by tabs, as
        /// RightsCache.NormalizeRoleSet makes it): each right is held when any ^roledet row of one of
        /// the roles grants it. A type with no row is not in the result, which means no right.
        /// </summary>
        public static Dictionary<string, FinalRight> LoadFinalRights(AxPond pond, string roleset)
        {
            Dictionary<string, FinalRight> result = new Dictionary<string, FinalRight>();
            List<string> roles = new List<string>(roleset.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries));
            string tname = pond.AxisID + ".^roledet";
            DataTable dt = pond.CatchFish("^roledet", int.MaxValue, null).Tables[0];
            foreach (DataRow rw in dt.Rows)
            {
                if (!roles.Contains(rw[tname + ".role"].ToString().Trim().ToLower()))
                    continue;
                string typename = rw[tname + ".typename"].ToString();
                FinalRight fr;
                if (!result.TryGetValue(typename, out fr))
                {
                    fr = new FinalRight();
                    result[typename] = fr;
                }
                fr.CanView |= true.Equals(rw[tname + ".canview"]);
                fr.CanEdit |= true.Equals(rw[tname + ".canedit"]);
                fr.CanAdd |= true.Equals(rw[tname + ".canadd"]);
                fr.CanDelete |= true.Equals(rw[tname + ".candelete"]);
            }
            return result;
        }

        private byte[] serializeEncrypt(object o)
        {
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Remoting));
            using (CryptoStream cs = new CryptoStream(ms, crypto.CreateEncryptor(), CryptoStreamMode.Write))
            {
                bf.Serialize(cs, o);
                cs.FlushFinalBlock();
                return ms.ToArray();
            }
        }

        private object deserializeDecrypt(byte[] enc)
        {
            BinaryFormatter bf = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Remoting));
            using (CryptoStream cs = new CryptoStream(new MemoryStream(enc, false), crypto.CreateDecryptor(), CryptoStreamMode.Read))
            {
                return bf.Deserialize(cs);
            }
        }

        #region AxPond members

        public override string AxisID
        {
            get { return axisID; }
            set { throw new Exception("The AxisID of a served database can't be changed"); }
        }

        public override bool Closed
        {
            get { return closed; }
        }

        public override void Close()
        {
            handshakeTimer.Dispose();
            try
            {
                // only links that were opened
                if (linkedPonds != null)
                    linkedPonds.CloseAll();
                listener.Disconnect(sesKey);
            }
            finally
            {
                closed = true;
            }
        }

        public override short TypesVersion
        {
            get { return listener.GetTypesVersion(sesKey); }
        }

        public override string[] GetLocalTypeNames(bool includeSystemTypes)
        {
            return listener.GetLocalTypeNames(sesKey, includeSystemTypes);
        }

        public override AxCompoundType GetLocalAxisType(string name)
        {
            return listener.GetLocalAxisType(sesKey, name);
        }

        public override List<AxFieldInfo> GetFieldInfo(AxCompoundType t)
        {
            return listener.GetFieldInfo(sesKey, t.Name);
        }

        public override AxCompoundType AddType(AxProposedCompoundType t)
        {
            return listener.AddType(sesKey, t);
        }

        public override AxTypeChangeInfo AnalyzeChangeType(AxCompoundType oldt, AxProposedCompoundType newt)
        {
            return listener.AnalyzeChangeType(sesKey, oldt.Name, newt);
        }

        public override AxCompoundType ChangeType(AxCompoundType oldt, AxProposedCompoundType newt, AxTypeChangeInfo defaultValues, IProgressVisualizer progress)
        {
            return listener.ChangeType(sesKey, oldt.Name, newt, defaultValues);
        }

        public override void ChangePropertyNames(AxCompoundType t, List<string> oldnames, List<string> newnames)
        {
            listener.ChangePropertyNames(sesKey, t.Name, oldnames, newnames);
        }

        public override void DeleteType(AxCompoundType t)
        {
            listener.DeleteType(sesKey, t.Name);
        }

        public override void RenameType(AxCompoundType t, string newName, string newComment, Dictionary<string, string> newTypeData)
        {
            listener.RenameType(sesKey, t.Name, newName, newComment, newTypeData);
        }

        public override Hashtable CreateFish(AxCompoundType t)
        {
            Hashtable fish = listener.CreateFish(sesKey, t.Name);
            AxUtil.FishTimes_UTCToLocal(fish, GetFieldInfo(t));
            return fish;
        }

        public override Hashtable LoadFish(AxCompoundType t, int key)
        {
            Hashtable fish = (Hashtable)deserializeDecrypt(listener.LoadFish(sesKey, t.Name, key));
            AxUtil.FishTimes_UTCToLocal(fish, GetFieldInfo(t));
            return fish;
        }

        public override bool SaveFish(AxCompoundType t, Hashtable fish)
        {
            Hashtable utc = (Hashtable)fish.Clone();
            AxUtil.FishTimes_LocalToUTC(utc, GetFieldInfo(t));
            short newVersion;
            bool result = listener.SaveFish(sesKey, t.Name, serializeEncrypt(utc), out newVersion);
            fish["^ver"] = newVersion;
            return result;
        }

        public override string[] SaveFishMulti(AxCompoundType t, Hashtable[] fishes)
        {
            List<AxFieldInfo> fis = GetFieldInfo(t);
            byte[][] fishEnc = new byte[fishes.Length][];
            for (int i = 0; i < fishes.Length; i++)
            {
                if (fishes[i] == null)
                    continue;
                Hashtable utc = (Hashtable)fishes[i].Clone();
                AxUtil.FishTimes_LocalToUTC(utc, fis);
                fishEnc[i] = serializeEncrypt(utc);
            }
            int[] newKeys;
            short[] newVersions;
            string[] messages = listener.SaveFishMulti(sesKey, t.Name, fishEnc, out newKeys, out newVersions);
            for (int i = 0; i < fishes.Length; i++)
            {
                // The server sends 0 for a record that got no key or no new version
                if (fishes[i] == null)
                    continue;
                if (newKeys[i] != 0)
                    fishes[i]["key"] = newKeys[i];
                if (newVersions[i] != 0)
                    fishes[i]["^ver"] = newVersions[i];
            }
            return messages;
        }

        public override void DeleteFish(AxCompoundType t, int key)
        {
            listener.DeleteFish(sesKey, t.Name, key);
        }

        public override string[] DeleteFishMulti(AxCompoundType t, int[] keys)
        {
            return listener.DeleteFishMulti(sesKey, t.Name, keys);
        }

        public override void WarnBulkSave(AxCompoundType t, int count)
        {
            listener.WarnBulkSave(sesKey, t.Name, count);
        }

        /// <summary>
        /// The server runs the load and keeps the encrypted result for this session, which is then
        /// fetched in chunks; the last chunk must end exactly at the length the server gave.
        /// </summary>
        public override AxDataTable SimpleLoad(AxFishnet net, AxParameterShed paramShed, IProgressVisualizer progress)
        {
            int length = listener.SimpleLoadBegin(sesKey, net, paramShed);
            byte[] enc = new byte[length];
            for (int offs = 0; offs < length; offs += SIMPLELOAD_CHUNKSIZE)
            {
                byte[] chunk = listener.SimpleLoadChunk(sesKey, offs, Math.Min(SIMPLELOAD_CHUNKSIZE, length - offs));
                Array.Copy(chunk, 0, enc, offs, chunk.Length);
            }
            AxDataTable dt = (AxDataTable)deserializeDecrypt(enc);
            // the server sends the columns' length restrictions as properties (see AxListener.SimpleLoadBegin)
            foreach (DataColumn col in dt.Columns)
            {
                string maxLength = AxDataTable.GetColumnProperty(col, "maxlength");
                if (maxLength.Length > 0)
                    col.MaxLength = int.Parse(maxLength);
            }
            return dt;
        }

        public override long GetCounter(string name, bool increment, out string expr)
        {
            return listener.GetCounter(sesKey, name, increment, out expr);
        }

        /// <summary>
        /// The superuser may do everything and a guest nothing; other users have the rights of their
        /// roles, read once from ^role/^roledet as the server reads them.
        /// </summary>
        public override bool HasRight(string typeName, RightKind kind)
        {
            if (user == AxUtil.SUPER)
                return true;
            if (user == null)
                return false;
            if (rights == null)
                rights = LoadFinalRights(this, roleset);
            FinalRight fr;
            if (!rights.TryGetValue(typeName, out fr))
                return false;
            if (kind == RightKind.View)
                return fr.CanView;
            else if (kind == RightKind.Edit)
                return fr.CanEdit;
            else if (kind == RightKind.Add)
                return fr.CanAdd;
            else
                return fr.CanDelete;
        }

        #endregion
    }
}
