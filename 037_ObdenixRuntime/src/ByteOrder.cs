namespace Obdenix.Runtime
{
    /// <summary>
    /// The byteorder of variables when communicating with PLC's via protocols like S7
    /// </summary>
    public enum ByteOrder
    {
        /// <summary> Little endian byteorder</summary>
        LittleEndian,

        /// <summary> Big endian byteorder</summary>
        BigEndian,

        // Word-swapped: the low register first, each register big-endian.
        MiddleEndian
    }
}
