/*
 * Parses newline-separated text into clauses keyed by each line's first character, lets callers
 * add, replace, read or remove clauses, and writes them back in the same format with Build. Lines
 * are split on '\n' only, so any '\r' stays at the end of that line's last field.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Alrivio.Forms
{
	public class ControlString
	{
		Dictionary<char, Clause> byClass;

		public ControlString(string cs)
		{
			if (cs == null) cs="";
			byClass = new Dictionary<char, Clause>();
			string[] lines = cs.Split('\n');
			foreach (string l in lines)
			{
				// Lines shorter than three characters or without a colon at index 1 are skipped,
				// and a later line with the same key replaces an earlier one.
				if (l.Length>=3 && l[1]==':')
				{
					int t = l.IndexOf('\t');
					if (t == -1) 
					{
						AddOrReplace(l[0], new Clause(l.Substring(2)));
					}
					else
					{
						string rest = l.Substring(t+1);
						string[] xs = rest.Split('\t');
						// "a:x\ty\tz" gives head "x" and tail ["y","z"].
						AddOrReplace(l[0], new Clause(l.Substring(2, t-2), xs));
					}
				}
			}
		}

		public void AddOrReplace(char classChar, Clause clause)
		{
			byClass[classChar]=clause;
		}

		public void Remove(char classChar)
		{
			byClass.Remove(classChar);
		}

		public Clause Get(char classChar)
		{
			// Returns null for an absent key rather than throwing.
			if (byClass.ContainsKey(classChar)) return byClass[classChar];
			else return null;
		}

		public string Build()
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in byClass.Keys)
			{
				Clause clause = byClass[c];
				sb.Append('\n');
				sb.Append(c);
				sb.Append(':');
				sb.Append(clause.Head);
				foreach(string tl in clause.Tail)
				{
					sb.Append('\t');
					sb.Append(tl);
				}
			}
			// Drops the newline written before the first clause, so an empty set builds "".
			if (sb.Length>0) sb.Remove(0,1);
			return sb.ToString();
		}


		/// <summary>A class representing a physical control string clause.</summary>
		public class Clause
		{
			public string Head;
			public string[] Tail;

			public Clause(string head)
			{
				Head=head;
				Tail=new string[0];
			}

			public Clause(string head, string[] tail)
			{
				Head=head; Tail=tail;
			}
		}
	}
}
