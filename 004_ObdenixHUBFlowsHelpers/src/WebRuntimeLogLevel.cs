namespace Obdenix.HUB.Flows.Helpers
{
    /// <summary>
    /// Level names a web runtime writes into its log files; the values rise with severity, except
    /// User (5), which is not a severity.
    /// </summary>
    public enum WebRuntimeLogLevel
    {
        Verbose = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Critical = 4,
        User = 5
    }
}
