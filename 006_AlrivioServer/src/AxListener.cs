/*
 * Serves remote client requests against database ponds. A client calls Connect to get a session
 * key and a TripleDES key and IV encrypted under its RSA public key. It then calls Authenticate to
 * bind the session to a pond by AxisID, as a checked user or as a guest. Every later request is
 * bracketed by beginServeRequest and endServeRequest, which validate the session and register the
 * work with the conflict manager. Pond calls run under a lock on the ServedPond, and payloads
 * travel as BinaryFormatter streams encrypted with the session key; large load results are parked
 * on the connection and pulled in chunks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Alrivio.Data;
using Alrivio.Util; // AxParameterShed
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data;
using System.Runtime.Remoting;

namespace Alrivio.Server
{
	/// <summary>
	/// Every remote entry point except Connect and Handshake goes through beginServeRequest first
	/// and calls endServeRequest in a finally block, so each BeginWork is matched by an EndWork.
	/// </summary>
	class AxListener : AxListenerDef
	{
		public const string DEFAULTPORT = "3569";
		/// <summary>
		/// Used as a set of unqualified type names: only the keys matter and every value is null;
		/// checkSecurityChanged looks these up to drop cached rights.
		/// </summary>
		protected readonly Dictionary<string, object> securityRelatedTypes;

		public AxListener()
		{
			securityRelatedTypes = new Dictionary<string, object>();
			securityRelatedTypes.Add("^user", null);
			securityRelatedTypes.Add("^role", null);
			securityRelatedTypes.Add("^roledet", null);
		}

		/// <summary>
		/// Masking with int.MaxValue clears the sign bit, so the result lies in 0..2147483647; for
		/// example, four bytes reading as -5 (0xFFFFFFFB) become 0x7FFFFFFB.
		/// </summary>
		private static int nextRandom(RandomNumberGenerator rng)
		{
			byte[] buf = new byte[4];
			rng.GetBytes(buf);
			return BitConverter.ToInt32(buf, 0) & int.MaxValue;
		}

		/// <summary>
		/// The client address is read from the remoting call context slot "ClientIPAddress" and
		/// stored on the connection for later IP checks in beginServeRequest.
		/// </summary>
		public override string Connect(byte[] rsaPublicKey, out byte[] desKey, out byte[] desIV)
		{
			System.Net.IPAddress ip = (System.Net.IPAddress) System.Runtime.Remoting.Messaging.CallContext.GetData("ClientIPAddress");
			if(ip==null)
				throw new Exception("Cannot obtain IP address of client");
			RandomNumberGenerator rnd = RandomNumberGenerator.Create();
			string sesKey;
			AxConnection con;
			RSACryptoServiceProvider rsa;

			// The key is three non-negative numbers concatenated in decimal, so its length varies;
			// for example, 12, 345 and 6789 give "123456789".
			sesKey = nextRandom(rnd).ToString()+nextRandom(rnd)+nextRandom(rnd);
			lock(Globals.Connections)
			{
				// A key that is already registered is rejected rather than regenerated, so the
				// client must call Connect again.
				if(Globals.Connections.ContainsKey(sesKey))
					throw new Exception("random number was not random enough; try connecting again");
			}

			con = new AxConnection(); // server-side initiated
			con.IPAddress = ip.ToString();
			// Each connection gets its own TripleDES key and IV, which serializeEncrypt and
			// deserializeDecrypt reuse for the whole session.
			con.Crypto = TripleDES.Create();
			con.Crypto.GenerateIV();
			con.Crypto.GenerateKey();

			rsa = new RSACryptoServiceProvider();
			// The client sends a CSP blob of its RSA public key; Encrypt with true uses OAEP
			// padding, so only the holder of the matching private key can recover the key and IV.
			rsa.ImportCspBlob(rsaPublicKey);
			desKey = rsa.Encrypt(con.Crypto.Key, true);
			desIV = rsa.Encrypt(con.Crypto.IV, true);

			lock(Globals.Connections)
			{
				// Registering the connection is what makes sesKey valid for later calls;
				// ServedPond stays null until Authenticate sets it.
				Globals.Connections[sesKey] = con;
			}
			return sesKey;
		}

		// Checks the session key, IP address, and "servedPond != null" if required.
		// If checkNullServedPond is set and the client is not authentificated, will throw an exception.
		private AxConnection beginServeRequest(string sesKey, bool checkNullServedPond)
		{
			// Connect and Handshake do not call this method, so they still answer while serving is
			// paused.
			if(!Globals.ServingClients)
				throw new Exception("The server is paused");

			AxConnection con;
			lock(Globals.Connections)
			{
				if(!Globals.Connections.ContainsKey(sesKey))
					throw new Exception("No such session key - session may have timed out or server was restarted");
				con = Globals.Connections[sesKey];
				// Refreshing LastAccessed under the same lock as the lookup marks the session as
				// active on every served request.
				con.LastAccessed = DateTime.UtcNow;
			}

			// The IP check runs only when the pond set enforces it; the caller's address is
			// compared as a string with the one recorded at Connect.
			if(Globals.Ponds.ControlEnforceIP)
			{
				System.Net.IPAddress ip = (System.Net.IPAddress) System.Runtime.Remoting.Messaging.CallContext.GetData("ClientIPAddress");
				if(ip==null)
					throw new Exception("Cannot obtain IP address of client");
				if(!ip.ToString().Equals(con.IPAddress))
					throw new Exception("Session's IP address does not match calling IP address");
			}

			// Authenticate and Disconnect pass false, because they run before a pond is bound or
			// must work whether or not one is.
			if(checkNullServedPond && con.ServedPond==null)
				throw new Exception("Authenticate failed; cannot process further requests");

			// A pond in an error state blocks every request on it, even when checkNullServedPond
			// is false.
			if(con.ServedPond!=null && con.ServedPond.ErrorMessage!=null)
				throw new Exception(con.ServedPond.ErrorMessage);

			// Once BeginWork has run, callers must reach endServeRequest; if any check above
			// throws, BeginWork never ran and no EndWork is needed.
			Globals.ConflictManager.BeginWork(con, false);
			return con;
		}

		private void endServeRequest(AxConnection con)
		{
			Globals.ConflictManager.EndWork(con);
		}

		public override void Disconnect(string sesKey)
		{
			// After removal the key is unknown, so later calls fail with "No such session key";
			// EndWork still runs for this request.
			AxConnection con = beginServeRequest(sesKey, false);
			try
			{
				lock(Globals.Connections)
				{
					Globals.Connections.Remove(sesKey); 
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		/// <summary>
		/// Serializes o through a CryptoStream into memory with the connection's encryptor and
		/// returns only the ciphertext, with no IV prefix.
		/// </summary>
		private byte[] serializeEncrypt(AxConnection con, object o)
		{
			MemoryStream ms = new MemoryStream();
			BinaryFormatter bf = new BinaryFormatter(null, 
				new StreamingContext(StreamingContextStates.Remoting));
			byte[] enc = null;
			using(CryptoStream cs = new CryptoStream(ms, con.Crypto.CreateEncryptor(), CryptoStreamMode.Write))
			{
				bf.Serialize(cs, o);
				// FlushFinalBlock writes the padded last block; without it ms.ToArray would miss
				// the tail of the ciphertext.
				cs.FlushFinalBlock();
				enc = ms.ToArray();
			}
			return enc;
		}

		/// <summary>
		/// Reverses serializeEncrypt with the same key and IV; PayloadBinder limits which types the
		/// stream may contain, and callers cast the result, so a payload of another type throws
		/// there.
		/// </summary>
		private object deserializeDecrypt(AxConnection con, byte[] enc)
		{
			BinaryFormatter bf = new BinaryFormatter(null, 
				new StreamingContext(StreamingContextStates.Remoting));
			bf.Binder = new PayloadBinder();
			MemoryStream ms = new MemoryStream(enc, false);
			object deserializedObject = null;
			using(CryptoStream cs = new CryptoStream(ms, con.Crypto.CreateDecryptor(), CryptoStreamMode.Read))
			{
				deserializedObject = bf.Deserialize(cs);
			}
			return deserializedObject;
		}

		/// <summary>
		/// A client's payload is a string or a record of property values, so only those types are
		/// read back; DBNull travels as a UnitySerializationHolder.
		/// </summary>
		private sealed class PayloadBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// The type is resolved from the assembly-qualified name; an unresolvable name
				// yields null and falls through to the exception.
				Type t = Type.GetType(typeName + ", " + assemblyName);
				if (t != null && (t == typeof(Hashtable) || t == typeof(AxDate) || t == typeof(DateTime) || t == typeof(decimal) ||
					t.IsPrimitive || typeName == "System.UnitySerializationHolder"))
					return t;
				throw new SerializationException("A client may not send an object of type " + typeName);
			}
		}

		public override object InitializeLifetimeService()
		{
			// Returning null gives the remoted object no lease, so the remoting infrastructure
			// never expires it.
			return null;
		}

		public override void Authenticate(string sesKey, string axisID, byte[] userEnc, byte[] pwEnc, out bool shouldChangePassword, out string roleset)
		{
			// The out parameters are set before any check so they have values even when the method
			// throws.
			shouldChangePassword = false;
			roleset = "";
			AxConnection con = beginServeRequest(sesKey, false);
			try
			{
				string user = null, pw = null;
				if(userEnc!=null)
					user = (string) deserializeDecrypt(con, userEnc);
				if(pwEnc!=null)
					pw = (string) deserializeDecrypt(con, pwEnc);
			
				// Identity is cleared before the pond is looked up, so a failure below never
				// leaves a user from an earlier Authenticate on this session.
				con.UserName = null;
				con.Superuser = false;
				con.Roleset = "";
				// ServedPond is assigned before it is validated, so an unknown AxisID leaves it
				// null and later calls needing a pond fail.
				con.ServedPond = Globals.Ponds.GetByAxisID(axisID);
				if(con.ServedPond==null)
					throw new Exception("AxisID '"+axisID+"' is unavailable");
				if(con.ServedPond.ErrorMessage!=null)
					throw new Exception(con.ServedPond.ErrorMessage);

				bool accessGranted = false;
				if(user!=null && user.Length>0)
				{
					lock(con.ServedPond)
					{
						string tname = con.ServedPond.AxisID+".^user";
						// Queries the pond's ^user table for rows whose user column equals the
						// supplied name; only exactly one matching row can grant access.
						FishnetBuilder fbuq = new FishnetBuilder(tname, 1, null);
						fbuq.FilterEquals(0, tname+".user", user, null);
						AxDataSet ds = con.ServedPond.Pond.CatchFish(fbuq.Fishnet);
						DataTable dtq = ds.Tables[0];
						if(dtq.Rows.Count==1)
						{
							DataRow rw = dtq.Rows[0];
							string realpw = rw[tname+".password"].ToString();
							string resetpw = rw[tname+".initialpassword"].ToString();
							string sroleset = rw[tname+".rights"].ToString();
							// ChangePassword stores today plus eight months here, so once that
							// date is earlier than today the client is asked to change the
							// password.
							DateTime changedate = (DateTime) rw[tname+".pwchangedate"];
							if(changedate<DateTime.Today)
								shouldChangePassword = true;
							// While an initial (reset) password is set, only it is accepted, not
							// the regular one, and a successful login always requests a password
							// change.
							if(resetpw.Length>0)
							{
								accessGranted = pw==resetpw;
								if(accessGranted)
									shouldChangePassword = true;
							}
							else
								accessGranted = pw==realpw;
							if(accessGranted)
							{
								con.UserName = user;
								con.Superuser = user=="super";
								// The normalized roleset is kept on the connection and also
								// returned to the client.
								con.Roleset = RightsCache.NormalizeRoleSet(sroleset);
								roleset = con.Roleset;
							}
						}
						// Both a wrong password and a user count other than one end here with the
						// same message.
						if(!accessGranted)
							throw new Exception("Invalid user or password for "+con.ServedPond.Pond.AxisID);
					}
				}
				else
				{
					// empty user: guest access, no password checking
					con.UserName = null;
					con.Superuser = false;
					con.Roleset = "";
				}			
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override bool Handshake(string sesKey)
		{
			// Handshake skips beginServeRequest, so it ignores the pause flag, the IP check and
			// the conflict manager; an unknown key returns false instead of throwing.
			lock(Globals.Connections)
			{
				if(!Globals.Connections.ContainsKey(sesKey))
					return false;
				Globals.Connections[sesKey].LastAccessed = DateTime.UtcNow;
				return true;
			}
		}

		public override void ChangePassword(string sesKey, byte[] oldPwEnc, byte[] newPwEnc)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				string oldpw = (string) deserializeDecrypt(con, oldPwEnc);
				string newpw = (string) deserializeDecrypt(con, newPwEnc);

				// Complexity is checked before the pond lock is taken, so weak passwords are
				// rejected without touching the table.
				if(!AxUtil.IsValidPassword(newpw))
					throw new Exception("Password is not complex enough");

				lock(con.ServedPond)
				{
					AxPond pond = con.ServedPond.Pond;
					string tname = pond.AxisID+".^user";
					FishnetBuilder fbuq = new FishnetBuilder(tname, 1, null);
					fbuq.FilterEquals(0, tname+".user", con.UserName, null);
					AxDataSet ds = pond.CatchFish(fbuq.Fishnet);
					DataTable dtq = ds.Tables[0];
					// Only zero rows is an error; with several matches the first row is changed.
					if(dtq.Rows.Count<1)
						throw new Exception("User not found");
					DataRow rw = dtq.Rows[0];
					string initialpw = (string) rw[tname+".initialpassword"];
					// The old password may match either the stored password or a non-empty initial
					// password; for example, with password "a" and initial "b", both "a" and "b"
					// are accepted.
					if(oldpw != (string) rw[tname+".password"] && (string.IsNullOrEmpty(initialpw) || oldpw != initialpw))
						throw new Exception("Old password does not match - not changed");
					// Clearing initialpassword ends reset mode, and the eight-month date stops
					// Authenticate requesting a change until that date passes.
					rw[tname+".initialpassword"] = "";
					rw[tname+".password"] = newpw;
					rw[tname+".pwchangedate"] = DateTime.Today.AddMonths(8);
					pond.SaveFish(ds, null);
					// ChangedSinceBackup marks the pond as modified; every write path in this
					// class sets it.
					con.ServedPond.ChangedSinceBackup = true;
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		// Return AxCompoundType.Name
		public override string[] GetLocalTypeNames(string sesKey, bool includeSystemTypes)
		{
			// Passing true requires a bound pond but no user, so guests can also list type names.
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					return con.ServedPond.Pond.GetLocalTypeNames(includeSystemTypes);
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override AxCompoundType GetLocalAxisType(string sesKey, string name)
		{
			// No rights check is made, so any session bound to a pond can read type definitions.
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					return con.ServedPond.Pond.GetLocalAxisType(name);
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override List<AxFieldInfo> GetFieldInfo(string sesKey, string typeName)
		{
			// The type is resolved by name first, and its field info is then read under the same
			// pond lock.
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					return con.ServedPond.Pond.GetFieldInfo(ct);
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override Hashtable CreateFish(string sesKey, string typeName)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					// Rights are checked under the pond lock before the new record is created.
					RightsEnforcer.CheckWriteRights(con.ServedPond, con, typeName, RightKind.Add);
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					Hashtable fish = pond.CreateFish(ct);
					con.ServedPond.ChangedSinceBackup = true;
					// Date and time fields are converted from server local time to UTC before the
					// record goes to the client; SaveFish converts them back.
					AxUtil.FishTimes_LocalToUTC(fish, pond.GetFieldInfo(ct));
					return fish;
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override void DeleteFish(string sesKey, string typeName, int key)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					RightsEnforcer.CheckWriteRights(con.ServedPond, con, typeName, RightKind.Delete);
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					pond.DeleteFish(ct, key);
					con.ServedPond.ChangedSinceBackup = true;
					// Deleting from ^user, ^role or ^roledet invalidates the pond's rights cache
					// so later checks see the change.
					checkSecurityChanged(con.ServedPond, typeName);
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		// returns undelete keys
		public override string[] DeleteFishMulti(string sesKey, string typeName, int[] keys)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					RightsEnforcer.CheckWriteRights(con.ServedPond, con, typeName, RightKind.Delete);
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					// The pond's string array is returned unchanged; per the comment above, it
					// lists keys that were not deleted.
					string[] undelKeys = pond.DeleteFishMulti(ct, keys);
					con.ServedPond.ChangedSinceBackup = true;
					checkSecurityChanged(con.ServedPond, typeName);
					return undelKeys;
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		// returns a ^ hashtable with all properties, serialized and encrypted
		public override byte[] LoadFish(string sesKey, string typeName, int fkey)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				// Read rights are checked against the qualified name AxisID.typeName, before the
				// pond lock is taken.
				checkReadRights(con, con.ServedPond.AxisID+"."+typeName);
				lock(con.ServedPond)
				{
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					Hashtable paths = pond.LoadFish(ct, fkey);
					AxUtil.FishTimes_LocalToUTC(paths, pond.GetFieldInfo(ct));
					// The record is serialized and encrypted inside the lock, so the returned
					// bytes match the state that was read.
					return serializeEncrypt(con, paths);
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		// save a ^ hashtable with all properties, serialized and encrypted
		public override bool SaveFish(string sesKey, string typeName, byte[] fishEnc, out short newVersion)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				// The payload is decrypted before the ^^root check; PayloadBinder limits it to a
				// Hashtable of the allowed value types.
				Hashtable fish = (Hashtable) deserializeDecrypt(con, fishEnc);
				if(typeName=="^^root")
					throw new Exception("Security violation: can't save ^^root to server");
				lock(con.ServedPond)
				{
					RightsEnforcer.CheckWriteRights(con.ServedPond, con, typeName, RightKind.Edit);
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					// Mirrors LoadFish: incoming UTC times are converted to server local time
					// before saving.
					AxUtil.FishTimes_UTCToLocal(fish, pond.GetFieldInfo(ct));
					bool result = pond.SaveFish(ct, fish);
					con.ServedPond.ChangedSinceBackup = true;
					checkSecurityChanged(con.ServedPond, typeName);
					// The new version is read back from the same hashtable after pond.SaveFish,
					// which is where the saved version is placed.
					newVersion = (short) fish["^ver"];
					return result;
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		// returns user messages
		public override string[] SaveFishMulti(string sesKey, string typeName, byte[][] fishEnc, out int[] newKeys, out short[] newVersion)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					List<AxFieldInfo> afi = pond.GetFieldInfo(ct);
					int count = fishEnc.Length;
					// Here the ^^root check runs after the type lookup, inside the lock.
					if(typeName=="^^root")
						throw new Exception("Security violation: can't save ^^root to server");
					Hashtable[] fishes = new Hashtable[count];
					for(int i=0; i<count; i++)
					{
						// A null entry stays null in fishes; its slots in newKeys and newVersion
						// keep the default 0.
						if(fishEnc[i]!=null)
						{
							Hashtable fish = (Hashtable) deserializeDecrypt(con, fishEnc[i]);
							AxUtil.FishTimes_UTCToLocal(fish, afi);
							fishes[i] = fish;
						}
					}
					// All entries are decrypted and converted before rights are checked, and the
					// check happens before anything is saved.
					RightsEnforcer.CheckWriteRights(con.ServedPond, con, typeName, RightKind.Edit);
					string[] result = pond.SaveFishMulti(ct, fishes);
					con.ServedPond.ChangedSinceBackup = true;
					checkSecurityChanged(con.ServedPond, typeName);
					newVersion = new short[count];
					newKeys = new int[count];
					for(int i=0; i<count; i++)
					{
						Hashtable fish = fishes[i];
						if(fish!=null)
						{
							// A missing ^ver or key leaves 0 for that index; for example, three
							// inputs with the middle one null give keys like [k1, 0, k3].
							if(fish.Contains("^ver"))
								newVersion[i] = (short) fish["^ver"];
							if(fish.Contains("key"))
								newKeys[i] = (int) fish["key"];
						}
					}
					return result;
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override int SimpleLoadBegin(string sesKey, AxFishnet net, Alrivio.Util.AxParameterShed paramShed)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				// The read-rights check needs a single type, so a fishnet over zero or several
				// tables is refused.
				if(net.AllTables.Count!=1)
					throw new Exception("Can't inspect type name of fishnet");
				string ts = ((AxTypedTableDef) net.AllTables[0]).AxisType;
				if(ts==null)
					throw new Exception("Can't inspect type name of fishnet");
				checkReadRights(con, ts);

				AxDataTable dt;
				lock(con.ServedPond)
				{
					AxPond p = con.ServedPond.Pond;
					// Only the load runs under the pond lock; column rewriting and encryption work
					// on the returned table afterwards.
					dt = p.SimpleLoad(net, paramShed, null);
				}
				// Mono's System.Data can't write a column's length restriction in the binary format, so the
				// lengths travel as column properties, which AxRemotePond turns back into MaxLength.
				foreach (DataColumn col in dt.Columns)
				{
					if (col.MaxLength >= 0)
					{
						AxDataTable.SetColumnProperty(col, "maxlength", col.MaxLength.ToString());
						col.MaxLength = -1;
					}
				}
                // Binary remoting format makes the DataTable serialize in binary form rather than
                // XML.
                dt.RemotingFormat = SerializationFormat.Binary;
				// The encrypted result replaces any earlier one not yet fully downloaded; the
				// client then fetches it with SimpleLoadChunk using the returned length.
				con.SimpleLoadResult = serializeEncrypt(con, dt);
			}
			finally
			{
				endServeRequest(con);
			}
			return con.SimpleLoadResult.Length;
		}

		/// <summary>
		/// A guest reads only the database settings, links and display types of the qualified type
		/// name; only the super account reads the users.
		/// </summary>
		private static void checkReadRights(AxConnection con, string qualifiedTypeName)
		{
			// Guests pass only for names ending in .^^dbprop, .^axislink or .^displaytype; a
			// signed-in user is refused only for names ending in ^user and not being super, and
			// otherwise passes here.
			if(con.UserName==null)
			{ // guest access
				if(!qualifiedTypeName.EndsWith(".^^dbprop") &&
					!qualifiedTypeName.EndsWith(".^axislink") &&
					!qualifiedTypeName.EndsWith(".^displaytype"))
					throw new Exception("Can't load data in guest access mode");
			}
			else if(!con.Superuser && qualifiedTypeName.EndsWith("^user"))
				throw new Exception("Only the super account can load user information");
		}

		// Return value: Chunk of byte[] which are being transferred
		public override byte[] SimpleLoadChunk(string sesKey, int offs, int size)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				if(con.SimpleLoadResult==null)
					throw new Exception("No load result is ready to download");
				// With a 1000-byte result, offs 900 and size 100 is the valid last chunk, while
				// offs 950 and size 100 is rejected because 1050 exceeds the length.
				if(offs<0 || size<1 || offs+size>con.SimpleLoadResult.Length)
					throw new Exception("Invalid offset and/or size");
				byte[] chunk = new byte[size];
				Array.Copy(con.SimpleLoadResult, offs, chunk, 0, size);
				// The result is released only when a chunk ends exactly at the last byte; chunks
				// may be fetched in any order.
				if(offs+size==con.SimpleLoadResult.Length)
					con.SimpleLoadResult = null;
				return chunk;
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override short GetTypesVersion(string sesKey)
		{
            AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					// The version is read under the pond lock so it is consistent with concurrent
					// type changes.
					return con.ServedPond.Pond.TypesVersion;
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override AxCompoundType AddType(string sesKey, AxProposedCompoundType t)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					// Schema changes are authorized as rights on the ^^root type: Add here, Edit
					// for changes and renames, Delete for DeleteType.
					RightsEnforcer.CheckWriteRights(con.ServedPond, con, "^^root", RightKind.Add);
					AxPond pond = con.ServedPond.Pond;
					con.ServedPond.ChangedSinceBackup = true;
					return pond.AddType(t);
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override AxTypeChangeInfo AnalyzeChangeType(string sesKey, string oldTypeName, AxProposedCompoundType newt)
		{
            AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(oldTypeName);
					// Unlike ChangeType, this analysis checks no write rights.
					return pond.AnalyzeChangeType(ct, newt);
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override void ChangePropertyNames(string sesKey, string typeName, List<string> oldnames, List<string> newnames)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					RightsEnforcer.CheckWriteRights(con.ServedPond, con, "^^root", RightKind.Edit);
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					// The name lists are passed to the pond as given, without any check here.
					pond.ChangePropertyNames(ct, oldnames, newnames);
					con.ServedPond.ChangedSinceBackup = true;
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override AxCompoundType ChangeType(string sesKey, string oldTypeName, AxProposedCompoundType newt, AxTypeChangeInfo defaultValues)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					RightsEnforcer.CheckWriteRights(con.ServedPond, con, "^^root", RightKind.Edit);
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(oldTypeName);
					con.ServedPond.ChangedSinceBackup = true;
					// defaultValues is an AxTypeChangeInfo, the type AnalyzeChangeType returns.
					return pond.ChangeType(ct, newt, defaultValues, null);
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override void DeleteType(string sesKey, string typeName)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					RightsEnforcer.CheckWriteRights(con.ServedPond, con, "^^root", RightKind.Delete);
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					// The type is removed through the pond; deletion needs the Delete right on
					// ^^root.
					pond.DeleteType(ct);
					con.ServedPond.ChangedSinceBackup = true;
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override void RenameType(string sesKey, string typeName, string newName, string newComment, Dictionary<string, string> newTypeData)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					RightsEnforcer.CheckWriteRights(con.ServedPond, con, "^^root", RightKind.Edit);
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					// The new name, comment and type data are applied in one pond call under the
					// lock.
					pond.RenameType(ct, newName, newComment, newTypeData);
					con.ServedPond.ChangedSinceBackup = true;
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		public override void WarnBulkSave(string sesKey, string typeName, int count)
		{
			AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					AxPond pond = con.ServedPond.Pond;
					AxCompoundType ct = pond.GetLocalAxisType(typeName);
					// No rights check is made and ChangedSinceBackup is not set; the count is
					// passed straight to the pond.
					pond.WarnBulkSave(ct, count);
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}

		protected void checkSecurityChanged(ServedPond sp, string typename)
		{
			// Matching is exact against the unqualified type name the client sent, so "^user"
			// matches but "X.^user" does not.
			if(securityRelatedTypes.ContainsKey(typename))
				sp.RightsCache.ForgetEverything();
		}

		public override long GetCounter(string sesKey, string name, bool increment, out string expr)
		{
            AxConnection con = beginServeRequest(sesKey, true);
			try
			{
				lock(con.ServedPond)
				{
					AxPond pond = con.ServedPond.Pond;
					con.ServedPond.ChangedSinceBackup = true;
					// ChangedSinceBackup is set even when increment is false.
					return pond.GetCounter(name, increment, out expr);
				}
			}
			finally
			{
				endServeRequest(con);
			}
		}
	}
}
