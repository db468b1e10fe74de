/*
 * Decides for each memory area whether it is read and written in whole words or in single bits;
 * the Request constructor stores the result, which sets both the subcommand bytes of the frame and
 * how write values are packed.
 */
using System;

namespace Obdenix.Slmp
{
    public static class MemLocationExtension
    {
        public static SubCommand AsSubCommand(this MemLocation location)
        {
            // All 28 declared members are listed, 10 word-wise and 18 bit-wise; only a value cast
            // from a number with no member reaches the default and throws, so building a Request
            // with such a value fails.
            switch (location)
            {
                case MemLocation.D:
                case MemLocation.Sd:
                case MemLocation.R:
                case MemLocation.Zr:
                case MemLocation.W:
                case MemLocation.Sw:
                case MemLocation.Tn:
                case MemLocation.Cn:
                case MemLocation.Sn:
                case MemLocation.Z:
                    return SubCommand.WordWise;

                case MemLocation.M:
                case MemLocation.Sm:
                case MemLocation.L:
                case MemLocation.F:
                case MemLocation.V:
                case MemLocation.S:
                case MemLocation.In:
                case MemLocation.Out:
                case MemLocation.B:
                case MemLocation.Sb:
                case MemLocation.Dx:
                case MemLocation.Dy:
                case MemLocation.Tc:
                case MemLocation.Ts:
                case MemLocation.Cc:
                case MemLocation.Cs:
                case MemLocation.Sc:
                case MemLocation.Ss:
                    return SubCommand.BitWise;

                default:
                    throw new ArgumentOutOfRangeException(nameof(location), location, null);
            }
        }
    }
}
