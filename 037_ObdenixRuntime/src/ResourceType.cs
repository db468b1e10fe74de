/*
 * Types resources with explicit values; Any is 0, the default, and Reserved jumps to 8.
 */
namespace Obdenix.Runtime
{
    public enum ResourceType
    {
        Any = 0x0,
        Disk = 0x1,
        Print = 0x2,
        Reserved = 0x8
    }
}
