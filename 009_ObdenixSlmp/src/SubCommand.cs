/*
 * The subcommand is sent in bytes 13 and 14; BitWise also makes writes pack two values per byte.
 */
namespace Obdenix.Slmp
{
    public enum SubCommand : ushort
    {
        WordWise = 0x0000,
        BitWise = 0x0001
    }
}
