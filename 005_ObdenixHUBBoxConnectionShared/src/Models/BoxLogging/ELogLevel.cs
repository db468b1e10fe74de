/*
 * Gives log levels explicit values 0 to 5, so stored numbers stay fixed.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging
{
    public enum ELogLevel
    {
        Verbose = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Critical = 4,
        User = 5
    }
}
