/*
 * Maps board model names to CPU architecture strings, looked up by exact key with the default
 * case-sensitive comparer.
 */
using System.Collections.Generic;

namespace Obdenix.Designer.Core
{
    internal static class IoTDeviceCpuArchitectures
    {
        public static Dictionary<string, string> Architectures { get; } = new Dictionary<string, string>
        {
            {"Raspberry Pi 2 Model B", "ARM"},
            {"Raspberry Pi 3", "ARM"},
            {"Minnowboard Max B3 PLATFORM", "x86"}
        };
    }
}
