/*
 * A reference to one pond record by key, with display text and visibility. Equality and hashing
 * use only the key, and NullRef lazily creates one shared empty instance.
 */
namespace Alrivio.Data
{
    public class AxFishRef
    {
        public int        Key;
        public string     Display = " ";
        public bool       Visible = true;
        private static AxFishRef nullRef;
        public override string ToString() { return Display; }
        public override bool Equals(object obj) { return obj is AxFishRef && ((AxFishRef) obj).Key==Key; }
        public override int GetHashCode() { return Key.GetHashCode(); }
        public static    AxFishRef NullRef {get{if (nullRef==null) nullRef=new AxFishRef(); return nullRef;}}
    } // public class AxFishRef
}
