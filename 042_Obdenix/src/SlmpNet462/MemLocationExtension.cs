using System;
using Obdenix.Slmp;

namespace Obdenix.SlmpNet462
{
    public static class MemLocationExtension
    {
        /// <summary>
        /// Maps each memory area to the sub command that says whether it is accessed in words or in
        /// bits.
        /// </summary>
        public static SubCommand AsSubCommand(this MemLocation location)
        {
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
                    // Any area not listed here cannot be turned into a request.
                    throw new ArgumentOutOfRangeException(nameof(location), location, null);
            }
        }
    }
}
