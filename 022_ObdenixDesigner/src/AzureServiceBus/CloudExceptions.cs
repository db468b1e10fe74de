using System;
using System.Net;

namespace Obdenix.Common.AzureServiceBus.Exceptions
{
    /// <summary>
    /// The device answered a request sent through the cloud with an error: its message and the
    /// HTTP status it gave (e.g. NotFound for a call the device's version does not know).
    /// </summary>
    public class CloudConnectionResultException : Exception
    {
        public CloudConnectionResultException(string message, int statusCode) : base(message)
        {
            StatusCode = (HttpStatusCode)statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    /// <summary>
    /// A project is larger than the cloud connection can carry; it has to be sent directly.
    /// </summary>
    public class ProjectTooLargeForCloudException : Exception
    {
        public ProjectTooLargeForCloudException(string message) : base(message)
        {
        }
    }
}
