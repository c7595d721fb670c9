using System;
using System.Collections.Generic;
using System.Text;


using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Server
{
	/// <summary>
	/// The RightsCache allows part of the Axis 1 Server's functions to look up the access rights held by any
	/// particular role set, a crucial and frequent operation when viewing an Axis pond through the Axis interface.
	/// 
	/// There is a static function, NormalizeRoleSet(), which the invoker must use to standardize the format of
	/// role sets.  It looks like a tab-delimited list of roles, alphabetized.  This allows two different users
	/// to have the same role list, and to share the same cache.  The invoker should use this role set consistently
	/// throughout his operation because there is no way for the implmenetation here to know they are identical
	/// in the absense of this normalized form.
	/// </summary>
	public class RightsCache
	{
		protected AxPond pond;
		protected Dictionary<string, Dictionary<string,FinalRight>> cache = new Dictionary<string, Dictionary<string,FinalRight>>();

		public RightsCache(AxPond pond)
		{
			this.pond = pond;
		}

		/// <summary>
		/// Null gives "". For example "Editor, admin" becomes "admin\teditor": split on commas,
		/// lower-cased, trimmed, sorted, tab-joined.
		/// </summary>
		public static string NormalizeRoleSet(string commaDelimitedRoleSet)
		{
			if (commaDelimitedRoleSet == null)
				return "";
			string[] roles = commaDelimitedRoleSet.Split(AxUtil.SPLITBY_COMMA, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < roles.Length; i++)
				roles[i] = roles[i].ToLower().Trim();
			Array.Sort(roles);
			StringBuilder sb = new StringBuilder();
			foreach (string role in roles)
				sb.Append("\t" + role);
			// Drops the tab added before the first role. An empty list stays "".
			if (sb.Length > 0)
				sb.Remove(0, 1);
			return sb.ToString();
		}

		public void ForgetEverything()
		{
			cache.Clear();
		}

		/// <summary>
		/// roleset must already be normalized. Other spellings of the same roles get their own
		/// cache entries and loads.
		/// </summary>
		public bool HasRight(string roleset, string typename, RightKind kind)
		{
			if (!cache.ContainsKey(roleset))
				load(roleset);
			Dictionary<string, FinalRight> sub = cache[roleset];
			// A type missing from the loaded rights means no right of any kind.
			if (!sub.ContainsKey(typename))
				return false;
			FinalRight fr = sub[typename];
			if (kind == RightKind.Edit)
				return fr.CanEdit;
			else if (kind == RightKind.Add)
				return fr.CanAdd;
			else if (kind == RightKind.Delete)
				return fr.CanDelete;
			else
				return false;
		}

		protected void load(string roleset)
		{
			cache[roleset] = AxRemotePond.LoadFinalRights(pond, roleset);
		}
	}
}
