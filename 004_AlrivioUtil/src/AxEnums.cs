namespace Alrivio.Util
{
#pragma warning disable 1591

    /// <summary>
    /// This must be byte, so it can be sent over a socket connection.
    /// </summary>
    public enum ScanOp : byte
    {
        /// <summary>
        /// Values are fixed because they are sent as bytes, so existing numbers must not change.
        /// </summary>
        LT = 0, LE = 1, NONE=2, STARTSWITH=3,
    }

    /// <summary>
    /// This enumeration gives the AxisBase primitive data types this library supports.
    /// </summary>
    public enum AxPrimitive : byte
    {
        /// <summary>
        /// Indicated a null reference (either weak or strong)
        /// </summary>
        NULL = 0,

        /// <summary>
        /// Currently not supported.  A weak reference to any AxisBase object.
        /// </summary>
        HANDLE = 1,

        /// <summary>
        /// A reference to a specific AxisInstance (e.g. a reference to an Incident)
        /// </summary>
        KEY = 2,

        /// <summary>
        /// A 64-bit integer
        /// </summary>
        INT64 = 16,

        /// <summary>
        /// A 32-bit integer
        /// </summary>
        INT32 = 17,

        /// <summary>
        /// A 16-bit integer
        /// </summary>
        INT16 = 18,

        /// <summary>
        /// An 8-bit integer
        /// </summary>
        UINT8 = 19,

        /// <summary>
        /// A 64-bit floating point number
        /// </summary>
        DOUBLE = 20,

        /// <summary>
        /// A 128-bit floating point number
        /// </summary>
        DECIMAL = 21,

        /// <summary>
        /// An arbitary length sequence of bytes.  May be useful for storing encoded audio or images,
        /// or possibly opaque pickled data describing arbitrarily complex data structures.
        /// </summary>
        BLOB = 32,

        /// <summary>
        /// A Unicode string
        /// </summary>
        STRING = 33,

        /// <summary>
        /// A date without a time (can be either local or UTC time - it makes no difference to us)
        /// </summary>
        DATE = 47,

        /// <summary>
        /// A date and time, presumably specifying the instant it refers to precisely in all
        /// time zones (UTC).
        /// </summary>
        DATETIME = 48,

        /// <summary>
        /// A boolean (true or false)
        /// </summary>
        BOOL = 49,
    };

    /// <summary>
    /// This enumeration describes the kinds of bulk changes that can be made to a column.
    /// </summary>
    public enum MassageKind
    {
        /// <summary>
        /// Trimming, truncating and both replace kinds only accept string columns; the set kinds
        /// work on any type.
        /// </summary>
        TrimLR,
        Truncate,
        SetValue,
        SetExpression,
        ReplaceValue,
        ReplaceExpression,
    };

    /// <summary>
    /// The modes run from no change up to a refused change in which the old object is kept.
    /// </summary>
    public enum PropertyChangeMode
    {
        NoChange, // No properties of an extant object were changed.
        SafeConversion, // A conversion occurred, but it would not have lost any data.
        LossConversion, // A conversion occurred, which lost some of the information in the object.
        Disallowed, // No conversion was possible; the previous object is kept intact, and a new DataType was created for the new needs.
    };
#pragma warning restore 1591
}
