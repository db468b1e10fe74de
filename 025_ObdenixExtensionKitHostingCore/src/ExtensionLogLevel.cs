namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// Log levels from lowest to highest; a sink writes every level at or above its minimum. Trace,
/// Information and Fatal are other names of Verbose, Info and Critical. Sent over the pipe as its
/// number.
/// </summary>
public enum ExtensionLogLevel
{
    Verbose = 0,
    Trace = Verbose,
    Debug = 1,
    Info = 2,
    Information = Info,
    Warning = 3,
    Error = 4,
    Critical = 5,
    Fatal = Critical
}
