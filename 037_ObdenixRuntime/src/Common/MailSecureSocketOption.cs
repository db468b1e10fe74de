namespace Obdenix.Common.Core.Enums
{
    /// <summary>How a mail connection secures its socket.</summary>
    public enum MailSecureSocketOption
    {
        None,
        Auto,
        SslTls,
        StartTls
    }
}
