/*
 * An InvalidOperationException that also carries an optional error code and request URL, both null
 * when not given.
 */
namespace Obdenix.Designer.Helpers;

public class MsGraphException : InvalidOperationException
{
    public string Url { get; }

    public string ErrorCode { get; }

    public MsGraphException(string message, string errorCode = null, string url = null) : base(message)
    {
        Url = url;
        ErrorCode = errorCode;
    }
}
