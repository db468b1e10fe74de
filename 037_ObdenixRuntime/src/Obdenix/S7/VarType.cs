/*
 * Lists S7 variable types, from a single bit through the numeric widths to string and time.
 */
namespace Obdenix.S7
{
    public enum VarType
    {
        Bit,
        Byte,
        Char,
        Word,
        DWord,
        UInt,
        Int,
        UdInt,
        DInt,
        Real,
        String,
        Time
    }
}
