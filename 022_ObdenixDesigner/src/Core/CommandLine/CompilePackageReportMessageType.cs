namespace Obdenix.Designer.Core.CommandLine
{
    /// <summary>
    /// The kinds of message in a compile report; a message's "Type" is the name of one of them.
    /// </summary>
    internal enum CompilePackageReportMessageType
    {
        Info,
        Warning,
        Error
    }
}
