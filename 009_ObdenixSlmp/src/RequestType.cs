/*
 * Command codes are sent little-endian in bytes 11 and 12, so Read goes out as 0x01 0x04.
 */
namespace Obdenix.Slmp
{
    public enum RequestType : ushort
    {
        Read = 0x0401,
        Write = 0x1401
    }
}
