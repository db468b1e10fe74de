/*
 * Lists the memory areas a request can address, each as the one-byte device code that Request
 * writes into byte 18 of the frame. Every member carries a Description attribute holding its own
 * name through nameof, so the text matches the member even after a rename.
 */
using System.ComponentModel;

namespace Obdenix.Slmp
{
    /// <summary>
    /// The byte base type keeps each value in one byte, so the cast in Request.AsReadOnlyMemory
    /// loses nothing.
    /// </summary>
    public enum MemLocation : byte
    {
        [Description(nameof(M))]
        M = 0x90,

        [Description(nameof(Sm))]
        Sm = 0x91,

        [Description(nameof(L))]
        L = 0x92,

        [Description(nameof(F))]
        F = 0x93,

        [Description(nameof(V))]
        V = 0x94,

        [Description(nameof(S))]
        S = 0x98,

        [Description(nameof(In))]
        In = 0x9C,

        [Description(nameof(Out))]
        Out = 0x9D,

        [Description(nameof(B))]
        B = 0xA0,

        [Description(nameof(Sb))]
        Sb = 0xA1,

        [Description(nameof(Dx))]
        Dx = 0xA2,

        [Description(nameof(Dy))]
        Dy = 0xA3,



        /// <summary>
        /// Codes 0xA4 to 0xA7 have no member, so a value cast from one of them is rejected by
        /// AsSubCommand.
        /// </summary>
        [Description(nameof(D))]
        D = 0xA8,

        [Description(nameof(Sd))]
        Sd = 0xA9,

        [Description(nameof(R))]
        R = 0xAF,

        [Description(nameof(Zr))]
        Zr = 0xB0,

        [Description(nameof(W))]
        W = 0xB4,

        [Description(nameof(Sw))]
        Sw = 0xB5,

        [Description(nameof(Tc))]
        Tc = 0xC0,

        [Description(nameof(Ts))]
        Ts = 0xC1,

        [Description(nameof(Tn))]
        Tn = 0xC2,

        [Description(nameof(Cc))]
        Cc = 0xC3,

        [Description(nameof(Cs))]
        Cs = 0xC4,

        [Description(nameof(Cn))]
        Cn = 0xC5,

        [Description(nameof(Sc))]
        Sc = 0xC6,

        [Description(nameof(Ss))]
        Ss = 0xC7,

        [Description(nameof(Sn))]
        Sn = 0xC8,

        [Description(nameof(Z))]
        Z = 0xCC
    }
}
