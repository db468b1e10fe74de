/*
 * Scopes resources with explicit values 1 to 5; no member is 0, which is the enum's default value.
 */
namespace Obdenix.Runtime
{
    public enum ResourceScope
    {
        Connected = 0x1,
        GlobalNetwork = 0x2,
        Remembered = 0x3,
        Recent = 0x4,
        Context = 0x5
    }
}
