namespace Alrivio.Forms {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Data.OleDb;


	/// <summary>
	/// Served widget that looks and acts like a spreadsheet -- has a header row and each row has fields lined up in columns with the header.
	/// It has a master band that repeats for each row.
	/// Has optional bands, Header, Intro, Conclusion and BrokenHeader, that don't repeat for each row.
	/// </summary>
	///
	[Serializable]
	public class ListNut : NutBase {
		#region - variables
		public Color BackColor = Color.White;
		public bool LabelsAboveDefault = true;
		public NutDataSource DataSource = new NutDataSource();

		public bool CanEdit = true;
		public bool CanAdd = true;
		public bool CanDelete = true;

		public Band Repeater;					// main stuff that repeats
		public Band Header;
		public Band Intro;
		public Band Conc;
		public Band BrokenHeader;

		public string GroupBy1;
		public int RepeaterStickyMargin;
		#endregion

		/// <summary>
		/// A non-null DataSource is not enough; it must also report IsValid.
		/// </summary>
		public bool HasDataSource() {
			return DataSource != null && DataSource.IsValid;
		}

		public override bool TraverseReferences(string targetName, string newName, bool doUpdate) {
			// Stays false when every part is null or nothing matched, so false means no reference
			// to targetName was found.
			bool result = false;
			if (DataSource != null) {
				result |= DataSource.TraverseReferences(targetName, newName, doUpdate);
			}
			// Each band call is the left operand of &&, so it runs on every non-null band and no
			// match cuts the walk short; a rename reaches all bands.
			if( Repeater != null && Repeater.TraverseUsedNuts(this, targetName, newName, doUpdate) ) {
				result = true;
			}
			if (Header != null && Header.TraverseUsedNuts(this, targetName, newName, doUpdate)) {
				result = true;
			}
			if (Intro != null && Intro.TraverseUsedNuts(this, targetName, newName, doUpdate)) {
				result = true;
			}
			if (Conc != null && Conc.TraverseUsedNuts(this, targetName, newName, doUpdate)) {
				result = true;
			}
			if (BrokenHeader != null && BrokenHeader.TraverseUsedNuts(this, targetName, newName, doUpdate)) {
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Unlike TraverseReferences, the order here is Intro, Header, Repeater, then Conc and
		/// BrokenHeader; |= still visits every non-null part.
		/// </summary>
		public override bool TraverseAxisIDs(string oldID, string newID) {
			bool result = false;
			if (DataSource != null) {
				result |= DataSource.TraverseAxisIDs(oldID, newID);
			}
			if (Intro != null) {
				result |= Intro.TraverseAxisIDs(this, oldID, newID);
			}
			if (Header != null) {
				result |= Header.TraverseAxisIDs(this, oldID, newID);
			}
			if (Repeater != null) {
				result |= Repeater.TraverseAxisIDs(this, oldID, newID);
			}
			if (Conc != null) {
				result |= Conc.TraverseAxisIDs(this, oldID, newID);
			}
			if (BrokenHeader != null) {
				result |= BrokenHeader.TraverseAxisIDs(this, oldID, newID);
			}
			return result;
		}

		public override NutBase Clone() {
			// Bands and the data source are cloned one by one after base.Clone so the copy gets its
			// own; a null one is left as base.Clone set it.
			ListNut result = (ListNut)base.Clone();
			if (DataSource != null) {
				result.DataSource = DataSource.Clone();
			}
			if (Repeater != null) {
				result.Repeater = Repeater.Clone();
			}
			if (Header != null) {
				result.Header = Header.Clone();
			}
			if (Intro != null) {
				result.Intro = Intro.Clone();
			}
			if (Conc != null) {
				result.Conc = Conc.Clone();
			}
			if (BrokenHeader != null) {
				result.BrokenHeader = BrokenHeader.Clone();
			}
			return result;
		}
		
	}
}
