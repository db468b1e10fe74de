namespace Obdenix.Common.Logging
{
    /// <summary>
    /// Log severity levels; Verbose is the lowest value. The file log stores the level by name.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
        Info,
        Warning,
        Error,
        Critical,
        Debug,
        User,
        Trace,
        Information,
        UserLog,
        Warn,
        Fatal,
        Exception,
        None
    }
}
