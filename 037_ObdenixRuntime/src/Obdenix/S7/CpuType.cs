/*
 * Names S7 CPU families with values spaced ten apart, from S7200 at 0 to S71500 at 40.
 */
namespace Obdenix.S7
{
    public enum CpuType
    {
        S7200 = 0,
        S7300 = 10,
        S7400 = 20,
        S71200 = 30,
        S71500 = 40,
    }
}
