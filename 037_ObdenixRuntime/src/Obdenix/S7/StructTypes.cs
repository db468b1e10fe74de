/*
 * Gives the S7 timer and counter structures fixed hexadecimal codes.
 */
namespace Obdenix.S7
{
    public enum StructTypes
    {
        Timer = 0x10,
        Counter = 0x06
    }
}
