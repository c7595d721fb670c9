using System;
using Alrivio.Util;
using Alrivio.Data;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	/// <summary>Used in Fishnets to describe the origin of calculated field variables and simple end graphics.</summary>
	[Serializable()]
	public class NutDataSource
	{
		public NutDataSourceKind Kind;
		public NutBase.UsedNut UsedNut;
		public string TableName;

		public bool IsValid
		{
			get
			{
				// The data source is valid only if kind is not None and it has a non-empty table name.
				bool ret = (Kind == NutDataSourceKind.None);
				// A null or empty table name makes the source invalid whatever its kind.
				if (TableName == null || TableName.Length == 0) ret = true;

				// Items from Outsource and Fishnet must have a used nut reference.
				if (Kind == NutDataSourceKind.Fishnet || Kind == NutDataSourceKind.Outsource)
				{
					if (UsedNut == null) ret = true;
				}
				// ret collects reasons for invalidity, so the result is its negation.
				return !ret;
			}
		}
	
		public NutDataSource()
		{
		}
		
		public NutDataSource(NutDataSourceKind kind, string tableName, NutBase.UsedNut usedNut)
		{
			Kind = kind;
			UsedNut = usedNut;
			TableName = tableName;
		}

		public NutDataSource(NutDataSourceKind kind, string tablename, NutBase nut) : this(kind, tablename, new NutBase.UsedNut(nut)) {}

		public NutDataSource Clone()
		{
			// MemberwiseClone copies fields shallowly; UsedNut is cloned separately so copies do
			// not share it.
			NutDataSource ret = (NutDataSource)MemberwiseClone();

			// Clone sub-items
			if (UsedNut != null) ret.UsedNut=UsedNut.Clone();

			return ret;
		}

		public bool TraverseReferences(string targetName, string newName, bool doUpdate)
		{
			bool changed = false;
			// |= keeps changed true once any step reports a change.
			if (UsedNut!=null) changed |= UsedNut.TraverseReferences(targetName, newName, doUpdate);
			return changed;
		}
		public bool TraverseAxisIDs(string oldID, string newID)
		{
			bool changed = false;
			if (UsedNut!=null) changed |= UsedNut.TraverseAxisIDs(oldID, newID);
			// The table name is updated even when UsedNut is null.
			changed |= AxUtil.UpdateAxisID(ref this.TableName, oldID, newID, true);
			return changed;
		}

	}
}
