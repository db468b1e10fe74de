/*
 * An InvalidOperationException that also carries an optional error code and URL, null when not
 * given.
 */
using System;

namespace Obdenix.Runtime;

public class MsGraphException : InvalidOperationException
{
    public string Url { get; }
    public string ErrorCode { get; }

    public MsGraphException(string message, string errorCode = null, string url = null) : base(message)
    {
        this.Url = url;
        this.ErrorCode = errorCode;
    }
}
