using System.ComponentModel;

namespace Obdenix.Slmp
{
    /// <summary>
    /// Memory area codes sent as the single device byte of a request; the Description text mirrors
    /// each member name.
    /// </summary>
    public enum MemLocation : byte
    {
        [Description("M")] M = 0x90,
        [Description("Sm")] Sm = 0x91,
        [Description("L")] L = 0x92,
        [Description("F")] F = 0x93,
        [Description("V")] V = 0x94,
        [Description("S")] S = 0x98,
        [Description("In")] In = 0x9C,
        [Description("Out")] Out = 0x9D,
        [Description("B")] B = 0xA0,
        [Description("Sb")] Sb = 0xA1,
        [Description("Dx")] Dx = 0xA2,
        [Description("Dy")] Dy = 0xA3,
        [Description("D")] D = 0xA8,
        [Description("Sd")] Sd = 0xA9,
        [Description("R")] R = 0xAF,
        [Description("Zr")] Zr = 0xB0,
        [Description("W")] W = 0xB4,
        [Description("Sw")] Sw = 0xB5,
        [Description("Tc")] Tc = 0xC0,
        [Description("Ts")] Ts = 0xC1,
        [Description("Tn")] Tn = 0xC2,
        [Description("Cc")] Cc = 0xC3,
        [Description("Cs")] Cs = 0xC4,
        [Description("Cn")] Cn = 0xC5,
        [Description("Sc")] Sc = 0xC6,
        [Description("Ss")] Ss = 0xC7,
        [Description("Sn")] Sn = 0xC8,
        [Description("Z")] Z = 0xCC
    }

    /// <summary>
    /// The command word sent little-endian, for example Read goes on the wire as 01 04.
    /// </summary>
    public enum RequestType : ushort
    {
        Read = 0x04_01,
        Write = 0x14_01
    }

    /// <summary>
    /// Selects whether Count and the data are in word units or bit units.
    /// </summary>
    public enum SubCommand : ushort
    {
        WordWise = 0x00_00,
        BitWise = 0x00_01
    }
}
