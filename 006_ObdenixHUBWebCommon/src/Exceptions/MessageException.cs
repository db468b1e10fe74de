/*
 * Exception whose ErrorMessage and StatusCode are turned into the HTTP response by the exception
 * handler middleware.
 */
using System.Net;

namespace Obdenix.HUB.Web.Common.Exceptions;

public class MessageException : Exception
{
    public string ErrorMessage { get; }
    public HttpStatusCode StatusCode { get; }

    /// <summary>
    /// Defaults to 500, which the handler wraps in a generic retry sentence.
    /// </summary>
    public MessageException(string errorMessage) : this(errorMessage, HttpStatusCode.InternalServerError)
    {
    }

    public MessageException(string errorMessage, HttpStatusCode statusCode)
    {
        ErrorMessage = errorMessage;
        StatusCode = statusCode;
    }
}
