/*
 * Exception that RestClient throws for failed requests, with the status name, the server's error
 * text or a wrapped transport message as its message.
 */
using System;

namespace Obdenix.Designer.RestClient
{
    [Serializable]
    internal class RestClientException : Exception
    {
        public RestClientException()
        {
        }

        public RestClientException(string message) : base(message)
        {
        }

        public RestClientException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
