/*
 * Copies public fields to and from Hashtable records in an AxPond, matching each field to the
 * entry stored under its lowercased name, with "key" holding the object's identity and "^ver" its
 * version.
 */
namespace Alrivio.Data {
	using System;
	using System.Collections;
	using System.Reflection;
	using Alrivio.Util;

	public abstract class AxObjectBase : IAxObject {
		protected short fishVersion;
		protected int axisKey;
		public int AxisKey { get { return axisKey; } set { axisKey = value; } }

		public AxObjectBase() {
		}

		public AxObjectBase(AxPond pond, AxCompoundType t, Hashtable fish) {
			if (fish == null && pond != null) {
				fish = pond.CreateFish(t);
				if (fish == null) throw new Exception("Can't create AxObjectBase. Type=" + (t == null ? "null" : t.Name));
				fishVersion = 1;
			}
			if (fish != null && (fish["key"] is int)) {
				axisKey = (int)fish["key"];
			}
			if (fish != null) {
				FieldInfo[] m = this.GetType().GetFields();
				for (int i = 0; i < m.Length; i++) {
					// A null entry is skipped, so that field keeps its current value.
					object o = fish[m[i].Name.ToLower()];
					if (o != null) {
						m[i].SetValue(this, o);
					}
				}
				object o1 = fish["^ver"];
				if (o1 is short) {
					fishVersion = (short)o1;
				}
			}
		}

		public bool Save(AxPond pond, AxCompoundType t) {
			Hashtable h;
			// A zero key marks an object not yet stored, so a new record is created to obtain its
			// key; otherwise a bare table carries the existing key.
			if (this.axisKey == 0) {
				h = pond.CreateFish(t);
				this.axisKey = (int)h["key"];
			} else {
				h = new Hashtable();
				h["key"] = this.AxisKey;
			}
			Type o = this.GetType();
			FieldInfo[] m = o.GetFields();
			foreach (FieldInfo f in m) {
				h[f.Name.ToLower()] = f.GetValue(this);
			}
			bool p = pond.SaveFish(t, h);
			// The version is read from h only after SaveFish has handled it.
			this.fishVersion = (short)h["^ver"];
			return p;
		}
	}
}
