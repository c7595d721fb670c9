// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors.Mask), written from how
// Alrivio.Forms calls it: a text editor's input checked against a regular expression.
namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, Regular }

    /// <summary>
    /// With MaskType.Regular a non-empty text must match EditMask as a whole; TextEdit refuses to
    /// let focus leave otherwise, beeping first when BeepOnError is set.
    /// </summary>
    public class MaskProperties
    {
        public MaskType MaskType { get; set; }
        public string EditMask { get; set; }
        public bool BeepOnError { get; set; }
    }
}
